/*
 * Opens a TCP connection to a station, sends an HTTP/1.0 GET for the mount path and discards the
 * response header, so Read afterwards returns only the body. Read passes straight through to the
 * network stream, and Dispose closes the stream before the client.
 */
using System;
using System.Net.Sockets;
using System.Text;

namespace ねとラジカセ_ {
    /// <summary>放送局のストリームを受信するクラス</summary>
    class SocketStream : IDisposable {
        /// <summary>放送局との接続</summary>
        private TcpClient client;
        /// <summary>受信ストリーム</summary>
        private NetworkStream stream;

        /// <summary>
        /// 放送局に接続し、応答ヘッダを読み飛ばす
        /// </summary>
        /// <param name="srv">サーバのホスト名</param>
        /// <param name="prt">ポート番号</param>
        /// <param name="mnt">ロケーションファイル</param>
        public SocketStream(string srv, string prt, string mnt) {
            client = new TcpClient(srv, int.Parse(prt));
            stream = client.GetStream();
            byte[] request = Encoding.ASCII.GetBytes("GET " + mnt + " HTTP/1.0\r\nHost: " + srv + ":" + prt + "\r\n\r\n");
            stream.Write(request, 0, request.Length);
            //空行までがヘッダ、nは行の文字数
            int b, n = 0;
            // Reading one byte at a time takes no body byte past the blank line. A 15-character
            // status line reaches LF with n=15 and resets; the next bare CRLF reaches LF with n=0
            // and ends the loop. If the connection closes first, the loop just stops.
            while ((b = stream.ReadByte()) >= 0) {
                if (b == '\n') {
                    if (n == 0) { break; }
                    n = 0;
                }
                else if (b != '\r') { n++; }
            }
        }

        /// <summary>
        /// ストリームのデータを読む。終端では0を返す
        /// </summary>
        public int Read(byte[] buffer, int offset, int count) {
            return stream.Read(buffer, offset, count);
        }

        /// <summary>
        /// 接続を閉じる
        /// </summary>
        public void Dispose() {
            stream.Close();
            client.Close();
        }
    }
}
