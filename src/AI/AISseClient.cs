using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DorleRa.AI
{
    /// <summary>
    /// Posts a review request and streams back SSE events as IAsyncEnumerable<AIReviewEvent>.
    /// Falls back to buffered JSON when the response isn't SSE.
    /// </summary>
    public sealed class AISseClient
    {
        private static readonly HttpClient _defaultHttpClient = new HttpClient
        {
            // SSE streams stay open as long as events are flowing; default
            // 100 s timeout would kill the connection on long reviews.
            Timeout = System.Threading.Timeout.InfiniteTimeSpan
        };

        private readonly HttpClient _httpClient;
        private readonly string _endpointUrl;
        private const int LambdaInactivitySeconds = 780;

        public AISseClient(string endpointUrl, HttpClient httpClient = null)
        {
            _endpointUrl = endpointUrl;
            _httpClient = httpClient ?? _defaultHttpClient;
        }

        public async IAsyncEnumerable<AIReviewEvent> StreamAsync(
            AIReviewRequest request,
            [System.Runtime.CompilerServices.EnumeratorCancellation]
            System.Threading.CancellationToken cancellationToken = default)
        {
            // Proactive abort timer: cancel once the inactivity window runs
            // out rather than wait on a half-dead socket.
            using var inactivityCts = new System.Threading.CancellationTokenSource(
                TimeSpan.FromSeconds(LambdaInactivitySeconds));
            // Either the caller's token or the inactivity timer cancels the send and the read.
            using var linkedCts = System.Threading.CancellationTokenSource
                .CreateLinkedTokenSource(cancellationToken, inactivityCts.Token);

            HttpResponseMessage response;
            var httpRequest = new HttpRequestMessage(HttpMethod.Post, _endpointUrl);
            httpRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("text/event-stream"));
            httpRequest.Content = new StringContent(
                request.ToJson().ToString(),
                Encoding.UTF8,
                "application/json");

            // ResponseHeadersRead returns as soon as headers arrive, so the body can be consumed
            // line by line instead of being buffered first.
            response = await _httpClient
                .SendAsync(httpRequest, HttpCompletionOption.ResponseHeadersRead,
                           linkedCts.Token)
                .ConfigureAwait(false);
            using (response)
            {
                if (!response.IsSuccessStatusCode)
                {
                    var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // The error body is read in full before throwing, so the message can carry the
                    // server's text.
                    throw AIReviewClient.MapHttpError(response.StatusCode, body);
                }

                var contentType = response.Content.Headers.ContentType?.MediaType ?? "";
                // The match is a substring test, so parameters such as a charset after the media
                // type do not matter.
                if (contentType.IndexOf("text/event-stream",
                        StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // inactivityCts is passed separately so the reader can push its deadline back;
                    // linkedCts.Token still ends the read when the caller cancels.
                    await foreach (var ev in ReadSseAsync(response, inactivityCts, linkedCts.Token)
                        .ConfigureAwait(false))
                    {
                        yield return ev;
                    }
                    yield break;
                }

                // Buffered JSON fallback: emit one content_delta + done.
                foreach (var ev in await ReadBufferedAsync(response).ConfigureAwait(false))
                {
                    yield return ev;
                }
            }
        }

        /// <summary>Parse `data: {json}\n` events from response, reset inactivity timer per line.</summary>
        private static async IAsyncEnumerable<AIReviewEvent> ReadSseAsync(
            HttpResponseMessage response,
            System.Threading.CancellationTokenSource inactivityCts,
            [System.Runtime.CompilerServices.EnumeratorCancellation]
            System.Threading.CancellationToken cancellationToken)
        {
            using var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            using var reader = new StreamReader(stream);
            // The line read takes no token, so cancelling disposes the response to end a read that
            // waits on a server that stopped sending.
            using var abortRead = cancellationToken.Register(response.Dispose);
            while (!cancellationToken.IsCancellationRequested)
            {
                // Reset the inactivity timer before EVERY line read, so the
                // read is only abandoned when the stream goes quiet.
                inactivityCts.CancelAfter(TimeSpan.FromSeconds(LambdaInactivitySeconds));
                string line;
                try
                {
                    line = await reader.ReadLineAsync().ConfigureAwait(false);
                }
                catch (Exception) when (cancellationToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException(cancellationToken);
                }
                // A null line is the end of the stream.
                if (line == null) yield break;
                // Blank lines separate SSE events and carry no payload.
                if (string.IsNullOrEmpty(line)) continue;
                // Lines without the "data: " prefix, such as comments or event names, are ignored;
                // the match is case-sensitive and needs the space.
                if (!line.StartsWith("data: ", StringComparison.Ordinal)) continue;
                var payload = line.Substring(6); // strip "data: "
                var ev = TryParseEvent(payload);
                if (ev != null)
                {
                    yield return ev;
                    // A done or error event ends the stream, so any lines the server sends after
                    // it are never read.
                    if (ev.Type == "done" || ev.Type == "error") yield break;
                }
            }
        }

        /// <summary>Parse a single SSE event JSON into an AIReviewEvent.</summary>
        private static AIReviewEvent TryParseEvent(string json)
        {
            try
            {
                var obj = JObject.Parse(json);
                // An unknown or missing type falls through and returns null, so the event is
                // dropped.
                switch (obj.Value<string>("type"))
                {
                    case "content_delta": return AIReviewEvent.ContentDelta(obj.Value<string>("text") ?? "");
                    // Token counts stay null when the fields are absent.
                    case "done": return AIReviewEvent.Done(obj["input_tokens"]?.Value<int?>(), obj["output_tokens"]?.Value<int?>());
                    case "error": return AIReviewEvent.Error(obj.Value<string>("message") ?? "Unknown error");
                }
            }
            catch (JsonException) { /* skip malformed event */ }
            return null;
        }

        /// <summary>Buffered JSON mode -- emits a single delta + done pair.</summary>
        private static async Task<List<AIReviewEvent>> ReadBufferedAsync(HttpResponseMessage response)
        {
            // Non-JSON bodies throw here instead of yielding an error event.
            var obj = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            var text = obj["review_text"]?.ToString();
            // A missing, null or empty review_text is treated as a failure, not as an empty
            // review.
            if (string.IsNullOrEmpty(text))
                throw new AIReviewException("Review returned an empty response.");
            int? inTok = obj["input_tokens"]?.Value<int?>();
            int? outTok = obj["output_tokens"]?.Value<int?>();
            return new List<AIReviewEvent>
            {
                AIReviewEvent.ContentDelta(text),
                AIReviewEvent.Done(inTok, outTok),
            };
        }
    }
}
