/*
 * Records one stream into an .mp3 file on its own thread, handing the data to a shared DataWriter
 * in chunks. The constructor builds a unique path from station name and date, parses the bitrate
 * and sets the chunk size. StartRec starts the thread when not already recording. StopRec clears
 * the flag that the read loop checks and waits up to 3 seconds. RecRadio buffers socket reads in a
 * MemoryStream, enqueues the buffer each time it passes the threshold, flushes the rest on exit,
 * then raises RecEnd. Bytes reach disk only while DataWriter.FileWrite is running.
 */
using System;
using System.IO;

namespace ねとラジカセ_ {
    /// <summary>録音を行うクラス</summary>
    class Rec {
        /// <summary>書き込みデータ書き込みクラス</summary>
        private DataWriter dw;
        /// <summary>録音を行うスレッド</summary>
        private System.Threading.Thread thread;
        /// <summary>URL</summary>
        private string url = "";
        /// <summary>保存フォルダのパス</summary>
        private string path = "";
        /// <summary>ビットレート</summary>
        private int bitrate;
        /// <summary>録音中かどうか</summary>
        private bool start;
        /// <summary>放送局</summary>
        private source s;
        /// <summary>バッファ大きさ</summary>
        private int cap = 512;

        /// <summary>
        /// 放送局情報を取得する
        /// </summary>
        public source Source { get { return s; } }

        /// <summary>
        /// バッファ容量を取得、設定する
        /// </summary>
        public BufferCapacity Buffer {
            // Only the four sizes are ever assigned here; any other value would read back as
            // Buffer4096.
            get {
                switch (cap) {
                    case 512:
                        return BufferCapacity.Buffer512;
                    case 1024:
                        return BufferCapacity.Buffer1024;
                    case 2048:
                        return BufferCapacity.Buffer2048;
                    case 4096:
                        return BufferCapacity.Buffer4096;
                    default:
                        return BufferCapacity.Buffer4096;
                }
            }
            // A value outside the four members leaves cap unchanged.
            set {
                switch (value) {
                    case BufferCapacity.Buffer512:
                        cap = 512;
                        break;
                    case BufferCapacity.Buffer1024:
                        cap = 1024;
                        break;
                    case BufferCapacity.Buffer2048:
                        cap = 2048;
                        break;
                    case BufferCapacity.Buffer4096:
                        cap = 4096;
                        break;
                }
            }
        }

        /// <summary>録音の終了を知らせる</summary>
        public event EventHandler RecEnd;

        /// <summary>
        /// 録音の開始
        /// </summary>
        /// <param name="dir">出力先フォルダ</param>
        /// <param name="so">放送局</param>
        /// <param name="capacity">バッファの容量</param>
        /// <param name="writer">バッファライター</param>
        /// <remarks>時間はフォーマットyyyyMMdd</remarks>
        public Rec(string dir, source so, BufferCapacity capacity, DataWriter writer) {
            // DateTime.Parse throws on an unparsable tims, which fails the constructor.
            path = so.nam + "(" + DateTime.Parse(so.tims).ToString("yyyyMMdd") + ")";
            // TrimEnd avoids a doubled separator, and characters not allowed in Windows file names
            // become spaces.
            path = dir.TrimEnd('\\') + "\\" + path.Replace('\\', ' ').Replace('/', ' ').Replace(':', ' ').Replace('*', ' ').Replace('?', ' ').Replace('"', ' ').Replace('<', ' ').Replace('>', ' ').Replace('|', ' ');
            //同名ファイルがある場合は一意のファイル名を生成する
            //一意の名前付けのため、-n(nは数字)を付加する
            if (File.Exists(path + ".mp3")) {
                // If X.mp3 and X-1.mp3 exist, the path becomes X-2.mp3; the check happens only
                // here, before DataWriter creates the file.
                int no = 1;
                while (File.Exists(path + "-" + no + ".mp3")) { no++; }
                path = path + "-" + no;
            }
            path += ".mp3";

            try {
                bitrate = int.Parse(so.bit);
            }
            catch {
                // A missing or non-numeric bit falls back to 32, which sizes the receive buffer at
                // 8192 bytes.
                bitrate = 32;
            }
            url = "http://" + so.srv + ":" + so.prt + so.mnt;
            s = so;
            thread = new System.Threading.Thread(new System.Threading.ThreadStart(RecRadio));
            switch (capacity) {
                case BufferCapacity.Buffer512:
                    cap = 512;
                    break;
                case BufferCapacity.Buffer1024:
                    cap = 1024;
                    break;
                case BufferCapacity.Buffer2048:
                    cap = 2048;
                    break;
                case BufferCapacity.Buffer4096:
                    cap = 4096;
                    break;
            }
            dw = writer;
        }

        /// <summary>
        /// 放送局の録音を開始する
        /// </summary>
        public void StartRec() {
            if (!start) {
                start = true;
                thread.Start();
            }
        }

        /// <summary>
        /// 放送局の録音を停止する
        /// </summary>
        public void StopRec() {
            if (start) {
                start = false;
                // Join returns after 3 seconds even if the thread is still blocked in Read; the
                // loop ends once that read returns.
                thread.Join(3000);
            }
        }

        /// <summary>
        /// 録音の終了を知らせる
        /// </summary>
        private void OnRecEnd() {
            if (RecEnd != null) { RecEnd(this, EventArgs.Empty); }
        }

        /// <summary>
        /// 放送局から録音を行う
        /// </summary>
        private void RecRadio() {
            //録音開始
            using (SocketStream net = new SocketStream(s.srv, s.prt, s.mnt)) {
                MemoryStream ms = new MemoryStream();
                try {
                    // cap is in KB, so 512 gives 524,288 bytes; it is read once, so changing
                    // Buffer during a recording has no effect.
                    int threshold = cap * 1024;
                    // Sized to about two seconds of audio, taking bitrate as kbps: 128 kbps gives
                    // 32768 bytes.
                    byte[] data = new byte[bitrate * 256];  //受信バッファ
                    int length = 0;                         //データサイズ
                    //止められるまで読む
                    while (start && (length = net.Read(data, 0, data.Length)) > 0) {
                        ms.Write(data, 0, length);
                        // Chunks exceed the threshold by at most one read's worth of bytes.
                        if (ms.Length > threshold) {
                            WriteQueue wq = new WriteQueue();
                            wq.FileName = path;
                            wq.Data = ms.ToArray();
                            ms.Close();
                            dw.Enqueue(wq);
                            // A fresh stream per chunk keeps each enqueued array separate from
                            // later data.
                            ms = new MemoryStream();
                        }
                    }
                    // Bytes left below the threshold when the loop ends are still enqueued rather
                    // than lost.
                    if (ms.Length > 0) {
                        WriteQueue wq = new WriteQueue();
                        wq.FileName = path;
                        wq.Data = ms.ToArray();
                        ms.Close();
                        dw.Enqueue(wq);
                        ms = new MemoryStream();
                    }
                }
                finally {
                    ms.Close();
                }
            }
            // Runs on the recording thread after the socket is disposed, both after a stop and at
            // stream end, but not if an exception escapes.
            OnRecEnd();
        }
    }
}
