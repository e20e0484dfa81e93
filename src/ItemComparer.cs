/*
 * Orders source records by one column chosen at construction, as an IComparer<source> that
 * ShakerSort can use. Text columns go through a private ordinal character comparison. The listener
 * and bitrate columns are parsed to int, and empty or unparsable text counts as 0. The time column
 * is parsed to DateTime, and a missing value counts as DateTime.MinValue. Reverse swaps the
 * operands instead of negating the result.
 */
using System;
using System.Collections.Generic;

namespace ねとラジカセ_ {
    /// <summary>
    /// 比較クラス
    /// </summary>
    class ItemComparer : IComparer<source> {
        /// <summary>列の場所</summary>
        private int column;
        /// <summary>反転フラグ</summary>
        private bool reverse;

        /// <summary>
        /// column selects the key: 0 nam, 1 gnl, 2 cln, 3 clns, 4 tims, 5 bit, 6 srv+prt+mnt, 7
        /// url; any other value makes every pair compare equal.
        /// </summary>
        public ItemComparer(int column, bool reverse) {
            this.column = column;
            this.reverse = reverse;
        }

        /// <summary>
        /// 降順にするかどうかを、取得する。
        /// </summary>
        public bool Reverse { get { return reverse; } }

        public int Compare(source x, source y) {
            switch (column) {
                case 0: //フィールド"nam"を比較
                    if (!reverse) { return Compare(x.nam, y.nam); }
                    else { return Compare(y.nam, x.nam); }
                case 1: //フィールド"gnl"を比較
                    if (!reverse) { return Compare(x.gnl, y.gnl); }
                    else { return Compare(y.gnl, x.gnl); }
                case 2: //フィールド"cln"を比較
                    int cmpCln1 = 0; //数値化
                    int cmpCln2 = 0;
                    // Parse failures are swallowed and leave 0, so "abc" against "5" gives 0 - 5 =
                    // -5 and unparsable values sort before positive counts.
                    try {
                        if (!string.IsNullOrEmpty(x.cln)) { cmpCln1 = int.Parse(x.cln); }
                    }
                    catch { }
                    try {
                        if (!string.IsNullOrEmpty(y.cln)) { cmpCln2 = int.Parse(y.cln); }
                    }
                    catch { }
                    // The difference carries sign and size: counts 12 and 30 give -18, so 12 sorts
                    // first.
                    if (!reverse) { return cmpCln1 - cmpCln2; }
                    else { return cmpCln2 - cmpCln1; }
                case 3: //フィールド"clns"を比較
                    int cmpClns1 = 0; //数値化
                    int cmpClns2 = 0;
                    try {
                        if (!string.IsNullOrEmpty(x.clns)) { cmpClns1 = int.Parse(x.clns); }
                    }
                    catch { }
                    try {
                        if (!string.IsNullOrEmpty(y.clns)) { cmpClns2 = int.Parse(y.clns); }
                    }
                    catch { }
                    if (!reverse) { return cmpClns1 - cmpClns2; }
                    else { return cmpClns2 - cmpClns1; }
                case 4: //フィールド"tims"を比較
                    // new DateTime() is DateTime.MinValue, so a missing or unparsable time counts
                    // as the oldest and sorts last in ascending order.
                    DateTime cmpTims1 = new DateTime(); //日付化
                    DateTime cmpTims2 = new DateTime();
                    try {
                        if (!string.IsNullOrEmpty(x.tims)) { cmpTims1 = DateTime.Parse(x.tims); }
                    }
                    catch { }
                    try {
                        if (!string.IsNullOrEmpty(y.tims)) { cmpTims2 = DateTime.Parse(y.tims); }
                    }
                    catch { }
                    // Compares the times themselves, so equal times are equal; ascending order puts
                    // the newest first.
                    if (!reverse) { return cmpTims2.CompareTo(cmpTims1); }
                    else { return cmpTims1.CompareTo(cmpTims2); }
                case 5: //フィールド"bit"を比較
                    int cmpBit1 = 0; //数値化
                    int cmpBit2 = 0;
                    try {
                        if (!string.IsNullOrEmpty(x.bit)) { cmpBit1 = int.Parse(x.bit); }
                    }
                    catch { }
                    try {
                        if (!string.IsNullOrEmpty(y.bit)) { cmpBit2 = int.Parse(y.bit); }
                    }
                    catch { }
                    if (!reverse) { return cmpBit1 - cmpBit2; }
                    else { return cmpBit2 - cmpBit1; }
                case 6: //フィールド"mnt"を比較
                    // The key joins server, port and mount as text, so the port compares by
                    // characters: "a8000/x" against "a80/y" differs at index 3, '0' minus '/' is
                    // 1, and the first sorts after.
                    string cmpMnt1 = x.srv + x.prt + x.mnt;
                    string cmpMnt2 = y.srv + y.prt + y.mnt;
                    if (!reverse) { return Compare(cmpMnt1, cmpMnt2); }
                    else { return Compare(cmpMnt2, cmpMnt1); }
                case 7: //フィールド"url"を比較
                    if (!reverse) { return Compare(x.url, y.url); }
                    else { return Compare(y.url, x.url); }
                default: //上記以外(ありえない)
                    return 0;
            }
        }

        /// <summary>
        /// Compares UTF-16 code units with no culture or case rules, so 'B' sorts before 'a'. When
        /// one string is a prefix of the other, the shorter one comes first.
        /// </summary>
        private int Compare(string x, string y) {
            int minLength = Math.Min(x.Length, y.Length);
            for (int i = 0; i < minLength; i++) {
                if (x[i] != y[i]) {
                    return x[i] - y[i];
                }
            }
            return x.Length - y.Length;
        }
    }
}
