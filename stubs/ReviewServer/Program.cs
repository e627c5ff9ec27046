// Stand-in for the AI review service: it reviews the model data itself (counts, kinds and entity ids) and streams that as SSE; it is not the real service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DorleRa.ReviewServer
{
    public static class Program
    {
        private const int DefaultPort = 8765;
        private static readonly Regex EidPattern = new Regex(@"\bEID:([0-9A-Fa-f]+)\b");
        private static readonly char[] WordSeparators = { ' ', '\t', '\r', '\n' };

        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : DefaultPort;
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Review service stand-in on http://127.0.0.1:" + port + "/review (Ctrl+C ends it)");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                Task.Run(() => Handle(context));
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            try
            {
                if (context.Request.Url.AbsolutePath.TrimEnd('/') != "/review")
                {
                    Answer(context, 404, "No review service at " + context.Request.Url.AbsolutePath + ".");
                    return;
                }
                if (context.Request.HttpMethod != "POST")
                {
                    Answer(context, 405, "Send the review request with POST.");
                    return;
                }
                JObject request;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    try
                    {
                        request = JObject.Parse(reader.ReadToEnd());
                    }
                    catch (JsonException ex)
                    {
                        Answer(context, 400, "The request is not JSON: " + ex.Message);
                        return;
                    }
                }
                Console.WriteLine(DateTime.Now.ToString("T") + " review for " + request.Value<string>("user") + " (" + request.Value<string>("reviewMode") + ")");
                StreamReview(context, request);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Request failed: " + ex.Message);
            }
            finally
            {
                context.Response.Close();
            }
        }

        private static void Answer(HttpListenerContext context, int status, string message)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            byte[] body = Encoding.UTF8.GetBytes(new JObject { ["message"] = message }.ToString(Formatting.None));
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        private static void StreamReview(HttpListenerContext context, JObject request)
        {
            context.Response.ContentType = "text/event-stream; charset=utf-8";
            context.Response.SendChunked = true;
            using (var writer = new StreamWriter(context.Response.OutputStream, new UTF8Encoding(false)))
            {
                string modelData = request.Value<string>("modelData") ?? "";
                if (modelData.Trim().Length == 0)
                {
                    Send(writer, new JObject { ["type"] = "error", ["message"] = "The model data is empty: there is nothing to review." });
                    return;
                }
                string review = Review(modelData, request.Value<string>("systemPromptData") ?? "");
                // One delta per line, as a model's reply arrives in pieces.
                foreach (string line in review.Split('\n'))
                {
                    Send(writer, new JObject { ["type"] = "content_delta", ["text"] = line + "\n" });
                }
                Send(writer, new JObject
                {
                    ["type"] = "done",
                    ["input_tokens"] = CountWords(modelData) + CountWords(request.Value<string>("systemPromptData")),
                    ["output_tokens"] = CountWords(review)
                });
            }
        }

        private static void Send(StreamWriter writer, JObject ev)
        {
            writer.Write("data: " + ev.ToString(Formatting.None) + "\n\n");
            writer.Flush();
        }

        /// <summary>
        /// Reads the model data as one record a line; a record's entity ids are written EID:hex and
        /// its kind is its first other word.
        /// </summary>
        private static string Review(string modelData, string systemPrompt)
        {
            string[] lines = modelData.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            var idsByKind = new SortedDictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            var unlocated = new List<int>();
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var repeated = new List<string>();
            for (int i = 0; i < lines.Length; i++)
            {
                MatchCollection ids = EidPattern.Matches(lines[i]);
                if (ids.Count == 0)
                {
                    unlocated.Add(i + 1);
                    continue;
                }
                string kind = EidPattern.Replace(lines[i], " ").Split(WordSeparators, StringSplitOptions.RemoveEmptyEntries)
                    .Select(w => w.Trim(',', ';', ':', '=', '|')).FirstOrDefault(w => w.Length > 0) ?? "(no kind)";
                if (!idsByKind.TryGetValue(kind, out List<string> list))
                {
                    idsByKind[kind] = list = new List<string>();
                }
                foreach (Match id in ids)
                {
                    list.Add(id.Groups[1].Value);
                    if (!seen.Add(id.Groups[1].Value))
                    {
                        repeated.Add(id.Groups[1].Value);
                    }
                }
            }

            var text = new StringBuilder();
            text.Append("### Model summary\n\n");
            text.Append("- " + lines.Length + " record(s) of model data naming " + seen.Count + " distinct entity id(s).\n");
            text.Append("- System prompt: " + CountWords(systemPrompt) + " word(s).\n\n");
            if (idsByKind.Count > 0)
            {
                text.Append("### Entities by kind\n\n| Kind | Count | Entities |\n| --- | --- | --- |\n");
                foreach (KeyValuePair<string, List<string>> kind in idsByKind)
                {
                    text.Append("| " + kind.Key + " | " + kind.Value.Count + " | EID:" + string.Join(",", kind.Value) + " |\n");
                }
                text.Append("\n");
            }
            text.Append("### Findings\n\n");
            if (unlocated.Count > 0)
            {
                text.Append("- Record(s) " + string.Join(", ", unlocated) + " carry no entity id and cannot be found in the drawing.\n");
            }
            if (repeated.Count > 0)
            {
                text.Append("- Entity id(s) given more than once: EID:" + string.Join(",", repeated.Distinct(StringComparer.OrdinalIgnoreCase)) + ".\n");
            }
            if (unlocated.Count == 0 && repeated.Count == 0)
            {
                text.Append("- Every record names one entity, each once.\n");
            }
            return text.ToString().TrimEnd('\n');
        }

        private static int CountWords(string text)
        {
            return (text ?? "").Split(WordSeparators, StringSplitOptions.RemoveEmptyEntries).Length;
        }
    }
}
