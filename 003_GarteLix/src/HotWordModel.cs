/*
 * HotWordModel presents one hot word with its zero-based rank. It derives a one-based number, a
 * shortened word and a brush colour from these two values. Both values are set only through the
 * constructor.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using System.Windows.Media;

namespace GarteLix {
    public class HotWordModel:ObservableObject {
        public HotWordModel(string word,int rank) {
            this.Word = word;
            this.Rank = rank;
        }
        public string Word { get; private set; }
        public int Rank { get; private set; }
        /// <summary>
        /// Rank 0 shows as "1".
        /// </summary>
        public string Number { get { return (Rank + 1).ToString(); } }
        public string DisplayWord {
            get {
                if (string.IsNullOrEmpty(Word)) {
                    return this.Word;
                }
                // Words over 10 characters keep their first 9 plus "...", giving 12 characters in
                // all.
                if (Word.Length > 10) {
                    return Word.Remove(9) + "...";
                }
                return Word;
            }
        }
        public Brush Color {
            get {
                // Ranks 0 to 2 each get their own red shade, and every other rank is gray.
                switch (Rank) {
                    case 0:
                        return Brushes.OrangeRed;
                    case 1:
                        return Brushes.Red;
                    case 2:
                        return Brushes.DarkRed;
                    default:
                        return Brushes.Gray;
                }
            }
        }
    }
}
