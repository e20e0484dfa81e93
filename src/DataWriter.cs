/*
 * Collects byte chunks from recording threads and appends them to files from a single writer loop.
 * Enqueue adds a WriteQueue item, grows the pending byte total, and raises QueueOver once more
 * than 25 items are pending or BufferOver once more than 10 MiB are pending. FileWrite loops until
 * End clears running and the queue is empty, appending each item's bytes to its file. FileWrite
 * won't start while an overflow flag is set and data remains, raising NowWriting instead. A start
 * with nothing pending clears both flags so the events can fire again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace ねとラジカセ_ {
    /// <summary>エンキューされたByte配列をファイルに書き込む</summary>
    class DataWriter {
        private Queue<WriteQueue> queue = new Queue<WriteQueue>();
        private bool running;
        private bool queueOver;
        private bool bufferOver;
        private int buffer;

        public event EventHandler QueueOver;
        public event EventHandler BufferOver;
        public event EventHandler NowWriting;

        /// <summary>キューにデータを格納する</summary>
        /// <param name="data">キューに格納するデータ</param>
        public void Enqueue(WriteQueue data) {
            // Called from recording threads while FileWrite dequeues on another thread, so the
            // queue and counter are locked.
            lock (queue) {
                queue.Enqueue(data);
                buffer += data.Data.Length;
            }
            // The flag lets QueueOver fire only on the first crossing; only a later FileWrite
            // start resets it.
            if (queue.Count > 25 && !queueOver) {
                if (QueueOver != null) { QueueOver(this, EventArgs.Empty); }
                queueOver = true;
            }
            // 1048576 * 10 is 10 MiB, or 10,485,760 bytes.
            if (buffer > 1048576 * 10 && !bufferOver) {
                if (BufferOver != null) { BufferOver(this, EventArgs.Empty); }
                bufferOver = true;
            }
        }

        /// <summary>キューからデータを取り出して書く処理を終了する</summary>
        public void End() {
            running = false;
        }

        /// <summary>キューの中のデータが全て書くまで排出し続ける</summary>
        public void FileWrite() {
            // After an overflow with bytes or items still pending, the call raises NowWriting and
            // returns without entering the loop.
            if ((bufferOver || queueOver) && (buffer > 0 || queue.Count > 0)) {
                if (NowWriting != null) { NowWriting(this, EventArgs.Empty); }
                return;
            }
            running = true;
            bufferOver = false;
            queueOver = false;
            // After End, the loop keeps going while items remain, so data enqueued before End is
            // still written; an empty queue is rechecked every 500 ms.
            while (running || queue.Count > 0) {
                if (queue.Count > 0) {
                    WriteQueue dq;
                    lock (queue) {
                        dq = queue.Dequeue();
                        buffer -= dq.Data.Length;
                    }
                    try {
                        using (FileStream fs = new FileStream(dq.FileName, FileMode.OpenOrCreate, FileAccess.ReadWrite)) {
                            // OpenOrCreate does not truncate, so seeking to the end turns each
                            // write into an append, and items with the same FileName build one
                            // file in enqueue order.
                            if (fs.Length > 0) { fs.Position = fs.Length; }
                            fs.Write(dq.Data, 0, dq.Data.Length);
                        }
                    }
                    catch (Exception e) {
                        // A failed write shows a message box and drops that item, then the loop
                        // goes on with the next.
                        MessageBox.Show(e.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                    }
                }
                else {
                    Thread.Sleep(500);
                }
            }
        }
    }
}
