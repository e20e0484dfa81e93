namespace ねとラジカセ_ {
    /// <summary>録音バッファの大きさを示す列挙体</summary>
    public enum BufferCapacity : int {
        /// <summary>バッファ容量512KB</summary>
        Buffer512 = 512,
        /// <summary>バッファ容量1024KB</summary>
        Buffer1024 = 1024,
        /// <summary>バッファ容量2048KB</summary>
        Buffer2048 = 2048,
        /// <summary>バッファ容量4096KB</summary>
        Buffer4096 = 4096,
    };

    /// <summary>ファイルへの書き込みデータを格納する</summary>
    internal struct WriteQueue {
        /// <summary>保存ファイル</summary>
        public string FileName;
        /// <summary>書き込みデータ</summary>
        public byte[] Data;
    }
}
