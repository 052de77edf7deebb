/*
 * Checks one logged line: a slash-separated date, a time whose fourth part has four digits, " : ",
 * the text and exactly one newline.
 */
using Xunit;

namespace BlindSolveSync.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void LinesStartWithDayMonthYearAndTenThousandths()
        {
            var log = Sky.Log(() => Logger.GetLogger().WriteLine("hello"));
            Assert.Matches(@"^\d\d/\d\d/\d{4} \d\d:\d\d:\d\d:\d{4} : hello\n$", log);
        }
    }
}
