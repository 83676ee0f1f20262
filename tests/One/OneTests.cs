/*
 * Integration tests against the databases named in One/One.json. One test checks that initializing
 * the sources creates a report table that has been dropped. The other checks that a language
 * string stored in the main database is used for a matching culture.
 */
using Apewer.Source;
using One;
using One.Tables;
using Xunit;

namespace Tests
{
    /// <summary>OneProgram holds one configuration per process, so the classes that load a One.json share this collection and never run at the same time.</summary>
    [Collection("OneProgram")]
    public class OneTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test loads the configuration again.
        /// </summary>
        public OneTests()
        {
            OneProgram.Initialize("One/One.json");
        }

        [Fact]
        public void InitAllCreatesReportTables()
        {
            using (var report = OneProgram.GetSource("mes_report"))
            {
                // Dropping the table first makes the later Contains check prove that InitAll
                // created it.
                report.Execute("drop table if exists ctm_count");
                Assert.DoesNotContain("ctm_count", report.TableNames());
            }

            OneSources.InitAll(false);

            using (var report = OneProgram.GetSource("mes_report"))
            {
                Assert.Contains("ctm_count", report.TableNames());
            }
        }

        [Fact]
        public void LanguageLoadsStringsFromStore()
        {
            using (var main = OneProgram.GetSource("mes_main"))
            {
                OneLanguage.Initialize(main);
                // Deleting the id before inserting lets the test rerun without leaving a duplicate
                // row.
                main.Execute("delete from one_language where _id = @id", new { id = 990001 });
                main.Insert(new LanguageString { Id = 990001, Code = "en", Text = "Pallet {0} not found." });
                OneLanguage.Load(main, true);
            }

            // The stored row for this id is in English, so the en-US list uses the stored text,
            // while vi falls back to the Chinese default passed in, formatted with P1.
            Assert.Equal("Pallet P1 not found.", new OneLanguage("en-US,en;q=0.9").First(990001, "托盘 {0} 不存在。", "P1"));
            Assert.Equal("托盘 P1 不存在。", OneLanguageExtensions.First(new OneLanguage("vi"), 990001, "托盘 {0} 不存在。", "P1"));
        }
    }
}
