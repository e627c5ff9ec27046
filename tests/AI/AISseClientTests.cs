/*
 * Tests AISseClient against a throwaway HTTP server on a loopback port. Each test starts a
 * OneShotServer that answers one request with a chosen status, content type and body. It then
 * reads the client's StreamAsync through Collect and compares the events as Describe's
 * type:text:input:output strings. The server also records the posted JSON and the Accept header,
 * so the request side is checked as well. The cases are an SSE stream with noise lines, an error
 * event that ends the stream, a stalled stream cancelled by the caller, a plain JSON answer, and
 * HTTP error statuses mapped to messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DorleRa.AI;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorleRa.Tests.AI
{
    public class AISseClientTests
    {
        /// <summary>Answers one request on 127.0.0.1 with the given status, type and body, and keeps what it got.</summary>
        private sealed class OneShotServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            private readonly Task _serving;

            /// <summary>With stall, the response stays open after the body, as a server that stops sending.</summary>
            public OneShotServer(int status, string contentType, string body, bool stall = false)
            {
                // Binding to port 0 lets the OS pick a free port; the probe is stopped at once so
                // the HttpListener can take that port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = "http://127.0.0.1:" + port + "/review";
                _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                _listener.Start();
                // Serving runs on a pool thread because GetContext blocks until the client
                // connects, so the constructor returns before any request arrives.
                _serving = Task.Run(() =>
                {
                    HttpListenerContext context = _listener.GetContext();
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        // RequestBody and Accept are set before the first response byte is
                        // written, so the tests can read them once Collect has returned.
                        RequestBody = reader.ReadToEnd();
                    }
                    Accept = context.Request.Headers["Accept"];
                    context.Response.StatusCode = status;
                    context.Response.ContentType = contentType;
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    // With stall the response is never closed here, so the client gets the body
                    // but no end of stream, and only its cancellation token can end the read.
                    if (!stall)
                    {
                        context.Response.Close();
                    }
                });
            }

            public string Url { get; }
            public string RequestBody { get; private set; }
            public string Accept { get; private set; }

            public void Dispose()
            {
                _listener.Close();
            }
        }

        private static async Task<List<AIReviewEvent>> Collect(OneShotServer server, AIReviewRequest request)
        {
            var events = new List<AIReviewEvent>();
            // The 20-second limit keeps a client that never finishes from hanging the test;
            // reaching it fails the test with a cancellation exception.
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(20)))
            {
                await foreach (AIReviewEvent ev in new AISseClient(server.Url).StreamAsync(request, cts.Token))
                {
                    events.Add(ev);
                }
            }
            return events;
        }

        private static string Describe(AIReviewEvent ev)
        {
            // Text falls back to Message, so an error event shows its message in the text slot,
            // and null token counts print as empty, as in done::12:3 or done:::.
            return ev.Type + ":" + (ev.Text ?? ev.Message) + ":" + ev.InputTokens + ":" + ev.OutputTokens;
        }

        [Fact]
        public async Task SseStream_PostsTheRequestJson_YieldsDeltasThenDoneInOrder_SkippingOtherLines()
        {
            // Only data lines carrying known JSON events count. The comment line, the event line,
            // the non-JSON data and the ping type are skipped. A data line with no space after the
            // colon still parses. The delta after done must not appear, because done ends the
            // stream.
            string sse =
                ": keep-alive\n" +
                "event: message\n" +
                "data: {\"type\":\"content_delta\",\"text\":\"## Review\\n\"}\n\n" +
                "data: not json\n\n" +
                "data: {\"type\":\"ping\"}\n\n" +
                "data:{\"type\":\"content_delta\",\"text\":\"no space\"}\n\n" +
                "data: {\"type\":\"content_delta\",\"text\":\"See EID:1A2F\"}\n\n" +
                "data: {\"type\":\"done\",\"input_tokens\":12,\"output_tokens\":3}\n\n" +
                "data: {\"type\":\"content_delta\",\"text\":\"after done\"}\n\n";
            using (var server = new OneShotServer(200, "text/event-stream; charset=utf-8", sse))
            {
                var request = new AIReviewRequest
                {
                    LicenseKey = "12345",
                    Product = "dm-electrical",
                    ReviewMode = "final",
                    ModelData = "EID:1A2F Fixture"
                };
                List<AIReviewEvent> events = await Collect(server, request);

                // The escaped \n inside the JSON arrives as a real newline in the first delta's
                // text.
                Assert.Equal(new[] { "content_delta:## Review\n::", "content_delta:See EID:1A2F::", "done::12:3" }, events.Select(Describe));
                Assert.Contains("text/event-stream", server.Accept);
                JObject body = JObject.Parse(server.RequestBody);
                Assert.Equal("12345", (string)body["licenseKey"]);
                Assert.Equal("dm-electrical", (string)body["product"]);
                Assert.Equal("final", (string)body["reviewMode"]);
                Assert.Equal("EID:1A2F Fixture", (string)body["modelData"]);
                // A null system prompt and user still go out, as empty strings.
                Assert.Equal("", (string)body["systemPromptData"]);
                Assert.Equal("", (string)body["user"]);
            }
        }

        [Fact]
        public async Task SseErrorEvent_EndsTheStream_AndDoneWithoutCountsHasNone()
        {
            string sse =
                "data: {\"type\":\"content_delta\",\"text\":\"a\"}\n\n" +
                "data: {\"type\":\"error\",\"message\":\"Model overloaded\"}\n\n" +
                "data: {\"type\":\"done\",\"input_tokens\":1,\"output_tokens\":1}\n\n";
            using (var server = new OneShotServer(200, "text/event-stream", sse))
            {
                // Nothing after the error event is yielded, not even the done that follows, and no
                // exception is thrown.
                Assert.Equal(new[] { "content_delta:a::", "error:Model overloaded::" }, (await Collect(server, new AIReviewRequest())).Select(Describe));
            }
            using (var server = new OneShotServer(200, "text/event-stream", "data: {\"type\":\"done\"}\n\n"))
            {
                // A done event without counts gives null counts, which Describe prints as empty.
                Assert.Equal(new[] { "done:::" }, (await Collect(server, new AIReviewRequest())).Select(Describe));
            }
        }

        [Fact]
        public async Task StalledStream_EndsWithCancellation_WhenTheCallerCancels()
        {
            using (var server = new OneShotServer(200, "text/event-stream", "data: {\"type\":\"content_delta\",\"text\":\"a\"}\n\n", stall: true))
            using (var cts = new CancellationTokenSource())
            {
                var events = new List<string>();
                // Reading runs as its own task so the test can bound it with WhenAny instead of
                // hanging on a stream that never ends.
                Task reading = Task.Run(async () =>
                {
                    await foreach (AIReviewEvent ev in new AISseClient(server.Url).StreamAsync(new AIReviewRequest(), cts.Token))
                    {
                        events.Add(Describe(ev));
                        // Cancelled while the next read waits on the silent server.
                        cts.CancelAfter(300);
                    }
                });
                // WhenAny returning the reading task shows that cancellation ended the blocked
                // read before the 20-second delay finished.
                Assert.Same(reading, await Task.WhenAny(reading, Task.Delay(TimeSpan.FromSeconds(20))));
                // The read must fail with OperationCanceledException or a subclass such as
                // TaskCanceledException, not complete normally.
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => reading);
                // Only the single delta the server sent before it stalled is seen.
                Assert.Equal(new[] { "content_delta:a::" }, events);
            }
        }

        [Fact]
        public async Task JsonAnswer_GivesOneDeltaAndDone_EmptyReviewTextThrows()
        {
            // A JSON answer instead of SSE becomes one content_delta holding review_text, followed
            // by a done that carries its token counts.
            using (var server = new OneShotServer(200, "application/json", "{\"review_text\":\"All fixtures circuited.\",\"input_tokens\":40,\"output_tokens\":4}"))
            {
                Assert.Equal(new[] { "content_delta:All fixtures circuited.::", "done::40:4" }, (await Collect(server, new AIReviewRequest())).Select(Describe));
            }
            using (var server = new OneShotServer(200, "application/json", "{\"review_text\":\"\",\"input_tokens\":40}"))
            {
                // An empty review_text gives an exception with this exact message instead of an
                // empty delta.
                var ex = await Assert.ThrowsAsync<AIReviewException>(() => Collect(server, new AIReviewRequest()));
                Assert.Equal("Review returned an empty response.", ex.Message);
            }
        }

        [Fact]
        public async Task HttpErrors_ThrowTheMappedMessage_WithTheServiceTextWhenJson()
        {
            // When the error body is JSON, its message field follows the status-based text, which
            // ends with the HTTP code, after a blank line.
            using (var server = new OneShotServer(401, "application/json", "{\"message\":\"License 12345 is not active.\"}"))
            {
                var ex = await Assert.ThrowsAsync<AIReviewException>(() => Collect(server, new AIReviewRequest()));
                Assert.Equal("The AI review service did not accept your DorleRa Electrical license. (HTTP 401)\n\nLicense 12345 is not active.", ex.Message);
            }
            // A body that is not JSON, such as this HTML, is left out, and only the text mapped to
            // 502 and the code remain.
            using (var server = new OneShotServer(502, "text/html", "<html><body>Bad gateway</body></html>"))
            {
                var ex = await Assert.ThrowsAsync<AIReviewException>(() => Collect(server, new AIReviewRequest()));
                Assert.Equal("The AI review service is unavailable right now. Please try again later. (HTTP 502)", ex.Message);
            }
        }
    }
}
