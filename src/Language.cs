/*
 * Turns an hour and minute into flags for the cells of a letter grid. The constructor resolves
 * every word spec (a row digit, then letters) to cell indices once. Lit then only sets precomputed
 * indices: the optional prefix, the words of the five-minute step, and the hour's words, with the
 * hour moved on from nextHourFrom and wrapped to twelve. Languages.All holds the built-in grids,
 * and callers pick one by its position there.
 */
using System;
using System.Collections.Generic;

namespace WordClock
{
    // One letter grid and the words in it that tell the time in five-minute steps. A word is
    // written as its row digit followed by its letters, e.g. "4PAST", and found in that row.
    internal class Language
    {
        public readonly string Name;
        public readonly string[] Rows;

        /// <summary>
        /// Cells of the prefix words. They are lit only when showPrefix is set.
        /// </summary>
        private readonly int[] prefix;
        /// <summary>
        /// Indexed by minute / 5. Each entry holds every cell of that step's words; English step 3,
        /// for example, covers A, QUARTER and PAST.
        /// </summary>
        private readonly int[][] steps;
        private readonly int[][] hours;
        /// <summary>
        /// For German this is "5EIN". It replaces EINS only on the exact hour.
        /// </summary>
        private readonly int[] fullHourOne;
        /// <summary>
        /// English uses 35 and German 25, so 14:35 in English and 14:25 in German already name
        /// three.
        /// </summary>
        private readonly int nextHourFrom;

        /// <summary>
        /// steps holds the words of the twelve five-minute steps, hours those of hours 0 to 11 (0 is
        /// twelve). From minute nextHourFrom on the next hour is named. fullHourOne, when not null,
        /// stands for hour one at the full hour.
        /// </summary>
        public Language(string name, string[] rows, string prefix, string[] steps, string[] hours,
                        int nextHourFrom, string fullHourOne)
        {
            Name = name;
            Rows = rows;
            // Rows must be assigned before these calls, because Cells looks words up in it and
            // Columns reads its first row.
            this.prefix = Cells(prefix);
            this.steps = Cells(steps);
            this.hours = Cells(hours);
            this.nextHourFrom = nextHourFrom;
            this.fullHourOne = fullHourOne == null ? null : Cells(fullHourOne);
        }

        /// <summary>
        /// Only row 0 is measured, so every row must be this long, or r * Columns + c would point
        /// into the wrong row.
        /// </summary>
        public int Columns { get { return Rows[0].Length; } }

        // One flag per letter, index r * Columns + c, then the four corner dots.
        public bool[] Lit(int hour, int minute, bool showPrefix, bool minuteDots)
        {
            // For the 10 by 11 grids this is 110 letter cells, so the array has 114 entries.
            int cells = Rows.Length * Columns;
            bool[] lit = new bool[cells + 4];
            int step = minute / 5;
            if (showPrefix) Light(lit, prefix);
            Light(lit, steps[step]);
            // Example: 14:35 in English gives (14 + 1) % 12 = 3, THREE; 23:40 gives 24 % 12 = 0,
            // TWELVE. Hours 0 and 12 both land on hours[0].
            int h = (hour + (minute >= nextHourFrom ? 1 : 0)) % 12;
            // The full-hour word replaces the usual one only when step is 0. At 13:05 the step is
            // 1, so German lights EINS rather than EIN.
            Light(lit, step == 0 && h == 1 && fullHourOne != null ? fullHourOne : hours[h]);
            if (minuteDots)
            {
                // minute % 5 is 0 to 4, so only the four dot slots are ever touched, filled from
                // the first. At 14:54 all four light.
                for (int k = 0; k < minute % 5; k++) lit[cells + k] = true;
            }
            return lit;
        }

        /// <summary>
        /// Words may share cells, such as German ZEHN and NEUN; setting a flag twice does no harm.
        /// </summary>
        private static void Light(bool[] lit, int[] cells)
        {
            foreach (int i in cells) lit[i] = true;
        }

        /// <summary>
        /// Keeps the order of specs, so position i still matches step i or hour i.
        /// </summary>
        private int[][] Cells(string[] specs)
        {
            int[][] result = new int[specs.Length][];
            for (int i = 0; i < specs.Length; i++) result[i] = Cells(specs[i]);
            return result;
        }

        // The cell indices of the space-separated words in spec.
        private int[] Cells(string spec)
        {
            List<int> cells = new List<int>();
            // Words are separated by single spaces. A doubled space would give an empty word and
            // fail on word[0].
            foreach (string word in spec.Split(' '))
            {
                // The row is one digit, so only rows 0 to 9 can be named. "4PAST" gives row 4.
                int row = word[0] - '0';
                string letters = word.Substring(1);
                // Ordinal search takes the first match in the row. "4PAST" is found at column 0 of
                // "PASTERUNINE", giving cells 44 to 47. "9NEUN" is found at column 3 of
                // "ZEHNEUNKUHR", where it overlaps ZEHN.
                int column = Rows[row].IndexOf(letters, StringComparison.Ordinal);
                // A misspelt spec therefore fails while Languages.All is being built, not later
                // while drawing.
                if (column < 0) throw new ArgumentException(letters + " is not in row " + row);
                for (int c = 0; c < letters.Length; c++) cells.Add(row * Columns + column + c);
            }
            return cells.ToArray();
        }
    }

    internal static class Languages
    {
        /// <summary>
        /// Order matters: index 0 is English and 1 is German. Settings.LanguageIndex and the tests
        /// refer to languages by these positions.
        /// </summary>
        public static readonly Language[] All = new Language[]
        {
            new Language("English",
                new string[]
                {
                    "ITLISASAMPM",
                    "ACQUARTERDC",
                    "TWENTYFIVEX",
                    "HALFSTENFTO",
                    "PASTERUNINE",
                    "ONESIXTHREE",
                    "FOURFIVETWO",
                    "EIGHTELEVEN",
                    "SEVENTWELVE",
                    "TENSEOCLOCK",
                },
                "0IT 0IS",
                new string[]
                {
                    "9OCLOCK", "2FIVE 4PAST", "3TEN 4PAST", "1A 1QUARTER 4PAST", "2TWENTY 4PAST",
                    "2TWENTY 2FIVE 4PAST", "3HALF 4PAST", "2TWENTY 2FIVE 3TO", "2TWENTY 3TO",
                    "1A 1QUARTER 3TO", "3TEN 3TO", "2FIVE 3TO",
                },
                new string[]
                {
                    "8TWELVE", "5ONE", "6TWO", "5THREE", "6FOUR", "6FIVE", "5SIX", "8SEVEN",
                    "7EIGHT", "4NINE", "9TEN", "7ELEVEN",
                },
                35, null),
            new Language("German",
                new string[]
                {
                    "ESKISTAFÜNF",
                    "ZEHNZWANZIG",
                    "DREIVIERTEL",
                    "VORFUNKNACH",
                    "HALBAELFÜNF",
                    "EINSXAMZWEI",
                    "DREIPMJVIER",
                    "SECHSNLACHT",
                    "SIEBENZWÖLF",
                    "ZEHNEUNKUHR",
                },
                "0ES 0IST",
                new string[]
                {
                    "9UHR", "0FÜNF 3NACH", "1ZEHN 3NACH", "2VIERTEL 3NACH", "1ZWANZIG 3NACH",
                    "0FÜNF 3VOR 4HALB", "4HALB", "0FÜNF 3NACH 4HALB", "1ZWANZIG 3VOR",
                    "2VIERTEL 3VOR", "1ZEHN 3VOR", "0FÜNF 3VOR",
                },
                new string[]
                {
                    "8ZWÖLF", "5EINS", "5ZWEI", "6DREI", "6VIER", "4FÜNF", "7SECHS", "8SIEBEN",
                    "7ACHT", "9NEUN", "9ZEHN", "4ELF",
                },
                25, "5EIN"),
        };
    }
}
