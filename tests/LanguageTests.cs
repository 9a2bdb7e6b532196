/*
 * Checks the grids by lighting a time with Language.Lit and reading the lit letters back as text,
 * so each expectation is the phrase a viewer sees. The assembly attribute below makes xUnit run
 * every test class in this assembly one at a time. The registry-backed tests need that, because
 * they share one settings key.
 */
using System.Collections.Generic;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WordClock.Tests
{
    public class LanguageTests
    {
        // The lit letters, a run of neighbouring letters in a row a word, then "+n" for n lit dots.
        static string Read(Language lang, bool[] lit)
        {
            List<string> words = new List<string>();
            for (int r = 0; r < lang.Rows.Length; r++)
            {
                string word = "";
                // Runs one past the last column so that a word touching the right edge is still
                // added.
                for (int c = 0; c <= lang.Columns; c++)
                {
                    // Neighbouring lit letters join into one word, which is why TWENTY and FIVE
                    // read as TWENTYFIVE.
                    if (c < lang.Columns && lit[r * lang.Columns + c]) { word += lang.Rows[r][c]; continue; }
                    if (word.Length > 0) words.Add(word);
                    word = "";
                }
            }
            int dots = 0;
            // Counts lit dots without recording which slots they occupy.
            for (int k = lang.Rows.Length * lang.Columns; k < lit.Length; k++) if (lit[k]) dots++;
            if (dots > 0) words.Add("+" + dots);
            return string.Join(" ", words);
        }

        /// <summary>
        /// Both helpers turn prefix and dots off, so the expected strings hold only the time words.
        /// </summary>
        static string English(int hour, int minute) { return Read(Languages.All[0], Languages.All[0].Lit(hour, minute, false, false)); }
        static string German(int hour, int minute) { return Read(Languages.All[1], Languages.All[1].Lit(hour, minute, false, false)); }

        [Fact]
        public void EnglishReadsTheTimeWithPrefixAndDots()
        {
            Language english = Languages.All[0];
            // 10:27 means step 5 (TWENTY FIVE PAST), hour TEN because 27 < 35, and 27 % 5 = 2
            // dots.
            bool[] lit = english.Lit(10, 27, true, true);
            Assert.Equal(english.Rows.Length * english.Columns + 4, lit.Length);
            Assert.Equal("IT IS TWENTYFIVE PAST TEN +2", Read(english, lit));
            // The first minute % 5 dots light, in slot order.
            Assert.True(lit[lit.Length - 4] && lit[lit.Length - 3] && !lit[lit.Length - 2] && !lit[lit.Length - 1]);
        }

        [Theory]
        [InlineData(0, "TWO OCLOCK")]
        [InlineData(5, "FIVE PAST TWO")]
        [InlineData(10, "TEN PAST TWO")]
        [InlineData(15, "A QUARTER PAST TWO")]
        [InlineData(20, "TWENTY PAST TWO")]
        [InlineData(25, "TWENTYFIVE PAST TWO")]
        [InlineData(30, "HALF PAST TWO")]
        [InlineData(34, "HALF PAST TWO")]
        [InlineData(35, "TWENTYFIVE TO THREE")]
        [InlineData(40, "TWENTY TO THREE")]
        [InlineData(45, "A QUARTER TO THREE")]
        [InlineData(50, "TEN TO THREE")]
        [InlineData(59, "FIVE TO THREE")]
        public void EnglishStepsNameTheNextHourFrom35(int minute, string expected)
        {
            // Hour 14 with minute 35 or later gives (14 + 1) % 12 = 3, THREE.
            Assert.Equal(expected, English(14, minute));
        }

        [Fact]
        public void EnglishHoursUseTheirOwnWordsAndTwelveForNoon()
        {
            Assert.Equal("TWELVE OCLOCK", English(0, 0));
            Assert.Equal("TWELVE OCLOCK", English(12, 0));
            Assert.Equal("TWENTY TO TWELVE", English(23, 40));
            Assert.Equal("TEN PAST FIVE", English(17, 10));
            // The hour FIVE and TEN are the ones in rows 6 and 9, not the minute words.
            Assert.True(Languages.All[0].Lit(5, 0, false, false)[6 * 11 + 4]);
            Assert.True(Languages.All[0].Lit(10, 0, false, false)[9 * 11]);
        }

        [Theory]
        [InlineData(0, "ZWEI UHR")]
        [InlineData(5, "FÜNF NACH ZWEI")]
        [InlineData(10, "ZEHN NACH ZWEI")]
        [InlineData(15, "VIERTEL NACH ZWEI")]
        [InlineData(20, "ZWANZIG NACH ZWEI")]
        [InlineData(24, "ZWANZIG NACH ZWEI")]
        [InlineData(25, "FÜNF VOR HALB DREI")]
        [InlineData(30, "HALB DREI")]
        [InlineData(35, "FÜNF NACH HALB DREI")]
        [InlineData(40, "ZWANZIG VOR DREI")]
        [InlineData(45, "VIERTEL VOR DREI")]
        [InlineData(50, "ZEHN VOR DREI")]
        [InlineData(55, "FÜNF VOR DREI")]
        public void GermanStepsNameTheNextHourFrom25(int minute, string expected)
        {
            // From minute 25, German names the next hour, so 14:25 already says DREI.
            Assert.Equal(expected, German(14, minute));
        }

        [Fact]
        public void GermanSaysEinOnlyAtTheFullHour()
        {
            // EIN appears only at step 0 with hour 1. At 13:05 the step is 1, so EINS is used, and
            // at 13:25 the hour moves on to ZWEI.
            Assert.Equal("EIN UHR", German(1, 0));
            Assert.Equal("FÜNF NACH EINS", German(13, 5));
            Assert.Equal("FÜNF VOR HALB ZWEI", German(13, 25));
            Assert.Equal("ZWÖLF UHR", German(0, 0));
            Assert.Equal("HALB ELF", German(10, 30));
            Assert.Equal("FÜNF UHR", German(5, 0));
            Assert.Equal("NEUN UHR", German(9, 0));
        }

        [Fact]
        public void PrefixAndDotsOffLightOnlyTheTime()
        {
            Language german = Languages.All[1];
            // 14:54 gives step 10 (ZEHN VOR), hour (14 + 1) % 12 = 3, and 54 % 5 = 4 dots.
            Assert.Equal("ES IST ZEHN VOR DREI +4", Read(german, german.Lit(14, 54, true, true)));
            Assert.Equal("ZEHN VOR DREI", Read(german, german.Lit(14, 54, false, false)));
        }
    }
}
