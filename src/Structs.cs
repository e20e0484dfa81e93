namespace ねとラジカセ_ {
    /// <summary>
    /// 放送局のサーバー情報
    /// </summary>
    public struct source {
        /// <summary>放送局のガイドURL</summary>
        public string url;
        /// <summary>放送局のジャンル</summary>
        public string gnl;
        /// <summary>放送局の名前</summary>
        public string nam;
        /// <summary>流れている曲</summary>
        public string tit;
        /// <summary>ロケーションファイル</summary>
        public string mnt;
        /// <summary>放送時刻</summary>
        public string tim;
        /// <summary>放送時刻</summary>
        public string tims;
        /// <summary>リスナー数</summary>
        public string cln;
        /// <summary>リスナー数</summary>
        public string clns;
        /// <summary>サーバのホスト名・ドメインまたはIPアドレス</summary>
        public string srv;
        /// <summary>使用ポード番号</summary>
        public string prt;
        /// <summary>放送局のMIMEタイプ</summary>
        public string typ;
        /// <summary>ビットレート(kbps)</summary>
        public string bit;
    }

    /// <summary>
    /// ふぁぼー検索クラス
    /// </summary>
    public struct Favorite {
        /// <summary>キーワード</summary>
        public string KeyWord;
        /// <summary>放送局名で検索する</summary>
        public bool Name;
        /// <summary>ジャンルで検索する</summary>
        public bool Genre;
        /// <summary>MP3フラグ</summary>
        public bool MP3;
        /// <summary>URLで検索する</summary>
        public bool URL;
        /// <summary>正規表現検索を行う</summary>
        public bool RegularExpression;
    }
}
