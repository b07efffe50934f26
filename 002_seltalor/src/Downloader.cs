/*
 * Downloads a URL to a local file over HTTP in one of two ways. The first is a single streamed
 * request, retried up to three times with growing delays. The second sends parallel ranged
 * requests, one per processor; each range is written to an outputPath.partN file, and the parts
 * are joined in index order. The single-request path uses one shared static HttpClient and accepts
 * a cancellation token, while the parallel path creates its own clients and takes no token. Both
 * report progress as a percentage through the optional IProgress and finish by reporting 100.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

public class Downloader
{
    /// <summary>
    /// Created once in the static constructor and shared by every single-request download; the
    /// parallel path does not use it.
    /// </summary>
    static readonly HttpClient client;

    static Downloader()
    {
        client = new HttpClient();
        // The 30-minute limit applies to each request sent through this shared client.
        client.Timeout = TimeSpan.FromMinutes(30);
    }

    /// <summary>
    /// 最稳定（推荐默认）：流式单线程（带重试）
    /// </summary>
    public static async Task DownloadSingleThreadAsync(
        string url,
        string outputPath,
        IProgress<double> progress,
        CancellationToken token)
    {
        // Three attempts in total. After the first failure the wait is 1 s, after the second it is
        // 2 s, and the third failure is rethrown. A cancellation is rethrown at once and is never
        // retried.
        int retryCount = 3;

        for (int i = 0; i < retryCount; i++)
        {
            try
            {
                await DownloadInternal(url, outputPath, progress, token);
                break;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch
            {
                if (i == retryCount - 1) throw;
                await Task.Delay(1000 * (i + 1));
            }
        }
    }

    /// <summary>
    /// ResponseHeadersRead lets the body be read as a stream in 512 KB chunks straight to disk, so
    /// the file is never held in memory whole. FileMode.Create truncates any partial file left by
    /// an earlier failed attempt.
    /// </summary>
    static async Task DownloadInternal(
        string url,
        string outputPath,
        IProgress<double> progress,
        CancellationToken token)
    {
        try
        {
            using (var response = await client.GetAsync(
                url,
                HttpCompletionOption.ResponseHeadersRead,
                token))
            {
                // A non-success status throws HttpRequestException, which the caller's catch-all
                // treats as a retryable failure.
                response.EnsureSuccessStatusCode();

                long? total = response.Content.Headers.ContentLength;
                // The value is -1 when the server sends no Content-Length. In that case the
                // percentage branch is skipped, and only the final 100 is reported.
                long totalBytes = total ?? -1;

                using (var input = await response.Content.ReadAsStreamAsync())
                using (var output = new FileStream(
                    outputPath,
                    FileMode.Create,
                    FileAccess.Write,
                    FileShare.None,
                    bufferSize: 512 * 1024,
                    options: FileOptions.SequentialScan))
                {
                    byte[] buffer = new byte[512 * 1024];

                    long readTotal = 0;
                    double lastReport = 0;

                    int read;

                    while ((read = await input.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                    {
                        // The token is checked after every read as well as being passed to
                        // ReadAsync and WriteAsync.
                        token.ThrowIfCancellationRequested();

                        await output.WriteAsync(buffer, 0, read, token);

                        readTotal += read;

                        if (totalBytes > 0)
                        {
                            double percent = readTotal * 100.0 / totalBytes;

                            // Progress is throttled to steps of at least one point. For example,
                            // with 10,000,000 bytes the first chunk of 524,288 bytes gives 5.24%
                            // and is reported; the next report waits until the percentage reaches
                            // at least 6.24, or until it hits 100.
                            if ((percent - lastReport >= 1.0) || percent >= 100)
                            {
                                lastReport = percent;
                                progress?.Report(percent);
                            }
                        }
                    }

                    // 100 is reported even when the length is unknown, so a caller may receive 100
                    // twice.
                    progress?.Report(100);
                }
            }
        }
        catch (OperationCanceledException)
        {
            // 取消时删除文件（避免cache误判）
            if (File.Exists(outputPath))
            {
                try { File.Delete(outputPath); } catch { }
            }
            // The cancellation still reaches the caller after the file is removed. Other failures
            // skip this handler, and the next attempt overwrites the partial file.
            throw;
        }
    }

    /// <summary>
    /// A HEAD request supplies the size, and a missing or zero Content-Length throws before any
    /// part starts. No cancellation token is accepted here.
    /// </summary>
    public static async Task DownloadMultiThreadAsync(string url, string outputPath, IProgress<double> progress)
    {
        try
        {

            int ThreadCount = Environment.ProcessorCount; //线程数
            using (var client = new HttpClient())
            {
                //获取文件大小
                var headResponse = await client.SendAsync(new HttpRequestMessage(HttpMethod.Head, url));

                headResponse.EnsureSuccessStatusCode();

                long totalSize = headResponse.Content.Headers.ContentLength ?? -1;

                if (totalSize <= 0)
                    throw new Exception("无法获取文件大小");

                long downloaded = 0;
                object locker = new object();

                // Each part gets an equal share, and the last part takes the remainder. For
                // example, with 1003 bytes and 8 processors the chunk is 125: part 0 covers bytes
                // 0–124, and part 7 covers 875–1002 (128 bytes).
                long chunk = totalSize / ThreadCount; //每个线程处理的长度

                string[] tempFiles = new string[ThreadCount];
                var tasks = new List<Task>();

                //创建分片下载任务
                for (int i = 0; i < ThreadCount; i++)
                {
                    int index = i;

                    long start = index * chunk;
                    long end = (index == ThreadCount - 1)
                        ? totalSize - 1
                        : start + chunk - 1;

                    tempFiles[index] = outputPath + ".part" + index;

                    tasks.Add(DownloadPart(
                        url,
                        tempFiles[index],
                        start,
                        end,
                        bytes =>
                        {
                            // Parts run concurrently and all update the shared downloaded counter,
                            // so the counter and the report are serialized under one lock. Reports
                            // are not throttled here; one is sent per buffer read.
                            lock (locker)
                            {
                                downloaded += bytes;
                                double percent = (downloaded * 100.0) / totalSize;

                                progress?.Report(percent);
                            }
                        }));
                }

                // If any part fails, WhenAll rethrows its exception and the merge below never
                // runs.
                await Task.WhenAll(tasks);

                //合并
                using (FileStream output = new FileStream(outputPath, FileMode.Create))
                {
                    // Parts are copied in index order, so the bytes land in their original
                    // sequence. Each part file is deleted right after its copy.
                    for (int i = 0; i < ThreadCount; i++)
                    {
                        using (FileStream part = new FileStream(tempFiles[i], FileMode.Open))
                        {
                            await part.CopyToAsync(output);
                        }
                        File.Delete(tempFiles[i]);
                    }
                }
                progress?.Report(100);
            }
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// The Range header asks for the inclusive span start..end. A 206 response is required, because
    /// a plain 200 would put the whole file into a single part and corrupt the merge.
    /// </summary>
    private static async Task DownloadPart(string url, string filePath, long start, long end, Action<long> onProgress)
    {
        try
        {
            using (var client = new HttpClient())
            {
                var request = new HttpRequestMessage(HttpMethod.Get, url);

                request.Headers.Range = new RangeHeaderValue(start, end);

                using (var response = await client.SendAsync(
                    request,
                    HttpCompletionOption.ResponseHeadersRead))
                {
                    response.EnsureSuccessStatusCode();
                    if (response.StatusCode != HttpStatusCode.PartialContent)
                        throw new HttpRequestException("Server did not return the requested range");
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    using (var fs = new FileStream(
                        filePath,
                        FileMode.Create,
                        FileAccess.Write,
                        FileShare.None))
                    {
                        byte[] buffer = new byte[81920]; //80KB

                        int read;

                        while ((read = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            await fs.WriteAsync(buffer, 0, read);

                            // Passes the bytes just written, not a running total; the caller adds
                            // them up.
                            onProgress?.Invoke(read);
                        }
                    }
                }
            }

        }
        catch
        {
            throw;
        }
    }
}
