/*
 * Runs one of two jobs chosen by the first argument. sort reads a tab-separated station file,
 * orders it with Sort.ShakerSort and an ItemComparer, and prints each station back as a 13-field
 * line. rec records every station at once: one DataWriter runs FileWrite on its own thread and is
 * shared by every Rec, a CountdownEvent counts the recordings still running, and a background
 * thread stops them all when a line is entered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace ねとラジカセ_ {
    /// <summary>放送局一覧の並べ替えと録音を行うコマンド</summary>
    static class Program {
        internal static void Main(string[] args) {
            if (args.Length >= 3 && args[0] == "sort") {
                source[] list = ReadStations(args[1]);
                // The column goes through int.Parse, so a non-numeric column throws; only the
                // exact word desc as a fourth argument reverses the order.
                Sort.ShakerSort(list, new ItemComparer(int.Parse(args[2]), args.Length > 3 && args[3] == "desc"));
                foreach (source s in list) {
                    Console.WriteLine(string.Join("\t", s.url, s.gnl, s.nam, s.tit, s.mnt, s.tim, s.tims, s.cln, s.clns, s.srv, s.prt, s.typ, s.bit));
                }
            }
            else if (args.Length >= 3 && args[0] == "rec") {
                // Without a fourth argument the buffer size is Buffer512; otherwise the number is
                // cast to BufferCapacity.
                BufferCapacity capacity = args.Length > 3 ? (BufferCapacity)int.Parse(args[3]) : BufferCapacity.Buffer512;
                DataWriter dw = new DataWriter();
                dw.QueueOver += delegate { Console.WriteLine("書き込み待ちが多すぎます"); };
                dw.BufferOver += delegate { Console.WriteLine("書き込み待ちが10MBを超えました"); };
                dw.NowWriting += delegate { Console.WriteLine("書き込み中です"); };
                Thread writer = new Thread(dw.FileWrite);
                writer.Start();
                List<Rec> recs = new List<Rec>();
                source[] list = ReadStations(args[1]);
                // With an empty station file the count is zero, so Wait returns at once.
                CountdownEvent ended = new CountdownEvent(list.Length);
                //Monoでは区切りが\だけの相対パスが解決されないため、フルパスにする
                string dir = Path.GetFullPath(args[2]);
                foreach (source s in list) {
                    Rec r = new Rec(dir, s, capacity, dw);
                    // Handlers are attached before any StartRec call below, so a stream that ends
                    // immediately still signals.
                    r.RecEnd += delegate (object sender, EventArgs e) {
                        Console.WriteLine("録音終了: " + ((Rec)sender).Source.nam);
                        ended.Signal();
                    };
                    recs.Add(r);
                }
                foreach (Rec r in recs) {
                    r.StartRec();
                    Console.WriteLine("録音開始: " + r.Source.nam + " " + r.Buffer);
                }
                //Enterで全て停止する。入力が閉じていれば終わるまで待つ
                Thread input = new Thread(delegate () {
                    if (Console.ReadLine() != null) {
                        foreach (Rec r in recs) { r.StopRec(); }
                    }
                });
                // Background, so a ReadLine still blocked after every recording ends does not keep
                // the process alive.
                input.IsBackground = true;
                input.Start();
                ended.Wait();
                //FileWriteが始まる前のEndは効かないため、終わるまで繰り返す
                do { dw.End(); } while (!writer.Join(1000));
            }
            else {
                Console.WriteLine("使い方: NetRadioRec.exe sort FILE COLUMN [desc] | rec FILE DIR [512|1024|2048|4096]");
            }
        }

        /// <summary>
        /// タブ区切りの放送局ファイルを読む。足りない項目は空文字列
        /// </summary>
        private static source[] ReadStations(string file) {
            List<source> list = new List<source>();
            foreach (string line in File.ReadAllLines(file)) {
                // The twelve added tabs guarantee at least 13 fields: a two-field line splits into
                // 14, with fields 2 to 12 empty; fields past index 12 are ignored.
                string[] f = (line + new string('\t', 12)).Split('\t');
                source s = new source();
                s.url = f[0]; s.gnl = f[1]; s.nam = f[2]; s.tit = f[3]; s.mnt = f[4]; s.tim = f[5]; s.tims = f[6];
                s.cln = f[7]; s.clns = f[8]; s.srv = f[9]; s.prt = f[10]; s.typ = f[11]; s.bit = f[12];
                list.Add(s);
            }
            return list.ToArray();
        }
    }
}
