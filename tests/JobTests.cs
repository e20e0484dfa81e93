/*
 * Runs both jobs end to end through Program.Main with the console redirected. Serve runs a TCP
 * server on a free loopback port that answers each connection with a fixed header and body. NewDir
 * gives each test its own temporary directory, and Run captures what Main prints.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace ねとラジカセ_ {
    /// <summary>The two jobs, run through Program.Main as README starts them.</summary>
    public class JobTests {
        /// <summary>Serves an HTTP/1.0 header and then body to each of the next times listeners on 127.0.0.1.</summary>
        internal static int Serve(byte[] body, int times) {
            // Port 0 lets the system pick a free port, which Serve returns for use in the station
            // lines.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Thread t = new Thread(delegate () {
                for (int i = 0; i < times; i++) {
                    // Connections are served one after another; disposing the client ends the
                    // body, so the reading side's Read returns 0.
                    using (TcpClient c = listener.AcceptTcpClient()) {
                        NetworkStream ns = c.GetStream();
                        StreamReader request = new StreamReader(ns);
                        // Skips the request header up to its blank line; a null at end of input
                        // also stops the loop.
                        while (!string.IsNullOrEmpty(request.ReadLine())) { }
                        byte[] header = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: audio/mpeg\r\n\r\n");
                        ns.Write(header, 0, header.Length);
                        ns.Write(body, 0, body.Length);
                    }
                }
                listener.Stop();
            });
            // Background, so a server still waiting for a connection does not keep the test run
            // alive.
            t.IsBackground = true;
            t.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        internal static string NewDir() {
            // A GUID name makes every call a new, empty directory.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static string Run(params string[] args) {
            TextWriter stdout = Console.Out;
            TextReader stdin = Console.In;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            // Empty input makes ReadLine return null at once, so rec never stops its recordings
            // and waits for every stream to end.
            Console.SetIn(new StringReader(""));
            try { Program.Main(args); }
            finally {
                // Restored in finally so a throwing Main does not leave later tests writing to the
                // captured console.
                Console.SetOut(stdout);
                Console.SetIn(stdin);
            }
            return output.ToString();
        }

        [Fact]
        public void SortPrintsStationsByColumnUpAndDown() {
            string file = Path.Combine(NewDir(), "stations.txt");
            File.WriteAllLines(file, new[] {
                "u1\tPop\tBeta\t\t/b\t\t2026/12/13 10:00:00\t12",
                "u2\tRock\talpha\t\t/a\t\t2026/12/12 09:00:00\t3\t50\th\t8000\taudio/mpeg\t64",
                "u3\tJazz\tGamma\t\t/g\t\t2026/12/13 11:00:00\t7",
            });
            // Takes field 2, the station name, from each printed line.
            Func<string, string> names = output => string.Join(",", output.Trim().Split('\n').Select(l => l.Split('\t')[2]));
            // Column 2 compares cln as a number: 3, 7 and 12 give alpha, Gamma, Beta, where string
            // order would put 12 before 7. Column 0 puts capitals before lower case, so alpha
            // comes last ascending.
            Assert.Equal("alpha,Gamma,Beta", names(Run("sort", file, "2")));
            Assert.Equal("Beta,Gamma,alpha", names(Run("sort", file, "2", "desc")));
            Assert.Equal("Beta,Gamma,alpha", names(Run("sort", file, "0")));
            Assert.Equal("alpha,Gamma,Beta", names(Run("sort", file, "0", "desc")));
            // The only fully filled line must come back with all 13 fields unchanged.
            Assert.Contains("u2\tRock\talpha\t\t/a\t\t2026/12/12 09:00:00\t3\t50\th\t8000\taudio/mpeg\t64", Run("sort", file, "2"));
        }

        [Fact]
        public void RecRecordsEveryStationUntilItsStreamEnds() {
            byte[] body = new byte[600000];
            // Seed 1 makes the body identical on every run.
            new Random(1).NextBytes(body);
            // Two connections, one for each station, both on this same port.
            int port = Serve(body, 2);
            string dir = NewDir();
            string file = Path.Combine(dir, "stations.txt");
            File.WriteAllLines(file, new[] {
                "\t\tA\t\t/a\t\t2026/12/13 10:00:00\t\t\t127.0.0.1\t" + port + "\t\t128",
                "\t\tB\t\t/b\t\t2026/12/12 10:00:00\t\t\t127.0.0.1\t" + port + "\t\t128",
            });
            string output = Run("rec", file, dir);
            Assert.Contains("録音終了: A", output);
            Assert.Contains("録音終了: B", output);
            // Each file is named after the station and the date digits of its start time, and must
            // hold the body byte for byte.
            Assert.Equal(body, File.ReadAllBytes(Path.Combine(dir, "A(20261213).mp3")));
            Assert.Equal(body, File.ReadAllBytes(Path.Combine(dir, "B(20261212).mp3")));
        }
    }
}
