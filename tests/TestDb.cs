using System;

// The tests share the program's static state and one database: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace seltalor.Tests
{
    /// <summary>The test database: MariaDB on this machine, loaded from the shipped schema by .ci/run.</summary>
    public static class TestDb
    {
        public static string Server => Environment.GetEnvironmentVariable("TEST_DB_SERVER") ?? "127.0.0.1";
        public static int Port => int.Parse(Environment.GetEnvironmentVariable("TEST_DB_PORT") ?? "3306");
        public static string User => Environment.GetEnvironmentVariable("TEST_DB_USER") ?? "seltalor";
        public static string Password => Environment.GetEnvironmentVariable("TEST_DB_PASSWORD") ?? "seltalor";
        public static string Database => Environment.GetEnvironmentVariable("TEST_DB_NAME") ?? "seltalor_test";

        public static string ConnectionString =>
            $"Server={Server};Port={Port};User ID={User};Password={Password};Database={Database};Allow User Variables=true;Character Set=utf8mb4";
    }
}
