/*
 * Sorts arrays in place with a bidirectional bubble sort. The IComparer overload forwards to the
 * Comparison overload. Each round sweeps forward to carry the largest remaining item toward end,
 * then backward to carry the smallest toward begin. The bounds then shrink to the last swap
 * positions.
 */
namespace ねとラジカセ_ {
    /// <summary>デリゲート宣言</summary>
    public delegate int Comparison(object x, object y);

    /// <summary>
    /// 放送局ソートクラス
    /// </summary>
    static class Sort {
        #region シェーカーソート(推奨)
        /// <summary>
        /// シェーカーソートを行う
        /// </summary>
        public static void ShakerSort<T>(T[] array, System.Collections.Generic.IComparer<T> comparer) {
            ShakerSort(array, comparer.Compare);
        }
        /// <summary>
        /// シェーカーソートを行う
        /// </summary>
        public static void ShakerSort<T>(T[] array, System.Comparison<T> comparison) {
            int begin = 0;
            // An empty array gives end -1; the first pass does nothing and sets end to 0, equal to
            // begin, ending the loop.
            int end = array.Length - 1;
            do {
                // w records the last swap. If the forward pass makes no swap, w stays at begin,
                // end becomes begin, and sorting stops.
                int w = begin;
                for (int i = begin; i < end; i++) {
                    // Only strict inequalities swap, so equal elements keep their relative order
                    // and the sort is stable.
                    if (comparison(array[i], array[i + 1]) > 0) {
                        T n = array[i];
                        array[i] = array[i + 1];
                        array[i + 1] = n;
                        w = i;
                    }
                }
                // Everything after the last forward swap is already in final place.
                end = w;
                if (begin == end) { break; }
                for (int i = end; i > begin; i--) {
                    if (comparison(array[i], array[i - 1]) < 0) {
                        T n = array[i];
                        array[i] = array[i - 1];
                        array[i - 1] = n;
                        w = i;
                    }
                }
                // If the backward pass made no swap, w still holds end from the forward pass, so
                // begin equals end and the loop exits.
                begin = w;
            }
            while (begin != end);
        }
        #endregion
    }
}
