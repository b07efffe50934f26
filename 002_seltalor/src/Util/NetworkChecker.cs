/*
 * Checks whether URLs are reachable by sending HTTP GET requests through one shared client with a
 * five-second timeout. TryReachUrlWithRetriesAsync tries a single URL up to maxRetries times,
 * counting only a success status code as reachable and pausing between attempts. CheckAnyUrlAsync
 * tries each URL in order and stops at the first reachable one.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace seltalor.Util
{
    public class NetworkChecker
    {
        /// <summary>
        /// Shared by every call, so the five-second timeout applies to each request.
        /// </summary>
        private static readonly HttpClient _httpClient =
            new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

        /// <summary>异步检测指定地址是否在线（返回成功的 HTTP 状态码才算在线）。</summary>
        public static async Task<bool> TryReachUrlWithRetriesAsync(
            string url,
            int maxRetries = 3,
            int delayMs = 500)
        {
            var attempt = 0;

            // A maxRetries of zero or less sends no request and returns false.
            while (attempt < maxRetries)
            {
                try
                {
                    using var response = await _httpClient
                        .GetAsync(url)
                        .ConfigureAwait(false);

                    if (response.IsSuccessStatusCode)
                        return true;
                }
                catch
                {
                    // 忽略异常，继续重试
                }

                // There is no pause after the last attempt; with maxRetries 3 the method waits
                // twice, between attempts one and two and between two and three.
                if (attempt < maxRetries - 1)
                    await Task.Delay(delayMs).ConfigureAwait(false);

                attempt++;
            }

            return false;
        }

        /// <summary>
        /// 依序载入多个 URL，依序重试连线，任一个成功即回传 true。
        /// </summary>
        public static async Task<bool> CheckAnyUrlAsync(
            IEnumerable<string> urls,
            int maxRetries = 3,
            int delayMs = 500)
        {
            // Each URL gets its full set of retries before the next one is tried, so the worst
            // case is the number of URLs times maxRetries requests.
            foreach (var url in urls)
            {
                if (await TryReachUrlWithRetriesAsync(url, maxRetries, delayMs)
                        .ConfigureAwait(false))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
