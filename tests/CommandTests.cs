using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.StandIn;
using Xunit;

namespace EE_LightingForACAD.Tests
{
    /// <summary>The commands as the stand-in AutoCAD console runs them.</summary>
    public class CommandTests
    {
        /// <summary>
        /// Both commands stop with a missing-source message once only this copy is deleted, so this
        /// is the path where they look for the block and table-style library.
        /// </summary>
        const string Library = "C:\\eel\\EEL.dwg";
        static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// A saved scheme copied beside the tests; the boxes, groups and specification rows
        /// expected below come from its contents.
        /// </summary>
        static readonly string Scheme = Path.Combine(Folder, "scheme.bin");

        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one; overwrite is
        /// on so that a copy edited by an earlier test is replaced.
        /// </summary>
        public CommandTests() { File.Copy(Path.Combine(Folder, "EEL.dwg"), Library, true); }

        /// <summary>
        /// Swaps the console streams so each prompt takes the next input line and all output is
        /// kept; Main runs until the input runs out, then calls Terminate and returns. The finally
        /// puts the real streams back even if Main throws, so later tests and the runner still use
        /// them.
        /// </summary>
        static string Run(string input)
        {
            TextReader stdin = Console.In;
            TextWriter stdout = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetIn(new StringReader(input));
            Console.SetOut(output);
            try { Program.Main(new[] { typeof(EE_LightingForACAD).Assembly.Location }); }
            finally { Console.SetIn(stdin); Console.SetOut(stdout); }
            return output.ToString();
        }

        /// <summary>
        /// Program.Main installs a new Document on each run, so this sees only what the last Run
        /// left in model space.
        /// </summary>
        static bool DrawingIsEmpty()
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            return !((BlockTableRecord)db.CurrentSpaceId.GetObject(OpenMode.ForRead)).Cast<ObjectId>().Any();
        }

        [Fact]
        public void OdDrawsEachBoxWithItsBreakersBusbarsAndGroupTable()
        {
            // The input answers the file dialog with the scheme path and the point prompt with
            // 0,0, then ends, which closes the session.
            string output = Run("od\n" + Scheme + "\n0,0\n");
            // The second box goes 300 below the first. Breakers sit 30 apart from x=100 (100, 130,
            // 160, 190, 220 for five groups). The busbar runs from x=75 to 15 past the last
            // breaker (235, or 175 for three groups). Each group table lies 129 below its breaker
            // row (-37 to -166, -337 to -466) with one column per group. Only the header row of
            // the second table is asserted.
            string[] expected =
            {
                "Schneider Electric_LeftSide (0,0,0)",
                "Schneider Electric_LeftSide (0,-300,0)",
                "Schneider Electric_803 (0,-12,0) LINE1=ЩО-1 LINE2=ЩРн-12з-1 IP31 LINE3=Schneider Electric LINE4=Pу=3.46кВт LINE5=Pр=2.9кВт LINE6=Iр=5.23А",
                "Line (75,-37,0) (235,-37,0) Continuous 1",
                "Line (75,-43,0) (235,-43,0) ACAD_ISO02W100 0.2",
                "Line (235,-42.25,0) (235,-43.75,0) Continuous 0.2",
                "Line (75,-337,0) (175,-337,0) Continuous 1",
                "Schneider Electric_203 (145,-337,0) LINE1=QS1 LINE2=iSW 3P 20A LINE3=ВВГнг(А)-FRLS 5x4",
                "Schneider Electric_101 (100,-37,0) LINE1=QF-1 LINE2=iC60N 1P LINE3=C10A LINE4=L1 LINE5=гр.1 - 0.5-0.9-2.5-20 LINE6=10 - 0.3-ВВГнг(А)-LS-3x1.5 LINE7= LINE8= LINE9= Type=Без КМ",
                "Schneider Electric_101 (130,-37,0) LINE1=QF-2 LINE2=iC60N 1P LINE3=C16A LINE4=L2 LINE5=гр.2 - 0.8-0.95-3.8-30 LINE6=24 - 0.6-ВВГнг(А)-LS-3x1.5 LINE7=КМ-1 LINE8=iCT 25A LINE9=1НО Type=КМ НО",
                "Schneider Electric_301 (160,-37,0) LINE1=QFD-1 LINE2=iID 2P LINE3=16A 30мА LINE4=L2 LINE5=гр.3 - 1.2-0.9-5.8-15 LINE6=18 - 0.4-ВВГнг(А)-LS-3x2.5 LINE7= LINE8= LINE9= Type=Без КМ",
                "Schneider Electric_103 (190,-37,0) LINE1=QF-3 LINE2=iC60N 3P LINE3=C16A LINE4=L2 LINE5=гр.4 - 2-0.92-3.3-25 LINE6=50 - 0.5-ВВГнг(А)-LS-5x2.5 LINE7=КМ-2 LINE8=iCT 25A LINE9=1НЗ Type=КМ НЗ",
                "Schneider Electric_101 (220,-37,0) LINE1=QF-4 LINE2=iC60N 1P LINE3=C10A LINE4=L3 LINE5= LINE6= LINE7= LINE8= LINE9= Type=Резерв",
                "Schneider Electric_101 (100,-337,0) LINE1=QF-1 LINE2=iC60N 1P LINE3=C10A LINE4=L1 LINE5=А-1 - 0.3-0.9-1.5-40 LINE6=12 - 0.4-ВВГнг(А)-FRLS-4x1.5 LINE7=КМ-1 LINE8=iCT 25A LINE9=1НО Type=КМ НО",
                "Schneider Electric_103 (130,-337,0) LINE1=QF-2 LINE2=iC60N 3P LINE3=C10A LINE4=L1 LINE5=А-1 - 0.9-0.9-1.5-35 LINE6=31.5 - 0.5-ВВГнг(А)-FRLS-2x3x1.5 LINE7=КМ-2 LINE8=iCT 25A LINE9=1НЗ Type=КМ НЗ",
                "Schneider Electric_101 (160,-337,0) LINE1=QF-3 LINE2=iC60N 1P LINE3=C10A LINE4=L2 LINE5=А-1 - 0.3-0.9-1.5-25 LINE6=7.5 - 0.2-ВВГнг(А)-FRLS-3x1.5 LINE7= LINE8= LINE9= Type=Без КМ",
                "Table (85,-166,0) 3x5 column width 30\n  | Гр.1 | Гр.2 | Розетки | Гр.4 | Резерв |\n  | 0.5 | 0.8 | 1.2 | 2 | 0 |\n  | 2.5 | 3.8 | 5.8 | 3.3 | 0 |",
                "Table (85,-466,0) 3x3 column width 30\n  | Ав.1 | Ав.2 | Ав.3 |",
            };
            // The trailing newline makes each expected text end a printed line; their order is not
            // checked.
            foreach (string line in expected)
                Assert.Contains(line + "\n", output);
        }

        [Fact]
        public void SpWritesTheHeaderAndTheWrappedLines()
        {
            // TABLESTYLE lines read name;rows;columns, so this cuts spA3's template to 2 rows; the
            // 9-row table expected below means the command adds the rows the specification needs.
            File.WriteAllText(Library, File.ReadAllText(Library).Replace("spA3;10;", "spA3;2;"));
            string output = Run("sp\n" + Scheme + "\n0,-700\n");
            // Wrapped cells go on extra rows that leave number, unit, quantity and weight empty.
            // Item 1's description takes three rows and its maker two. Hyphenated codes break
            // after the hyphen (ВВГнг(А)- / LS, iC60N- / C10/1P). Item 2's quantity is empty on
            // its first row too.
            Assert.Contains("Table (0,-700,0) 9x9 column width 0\n"
                + "  | Поз. | Наименование и техническая характеристика | Тип, марка, обозначение документа, опросного листа | Код продукции | Поставщик | Ед. изме- рения | Кол. | Масса 1 ед. кг | Примечание |\n"
                + "  | 1 | Светильник светодиодный | ДПО-40 | 1234567 | Световые | шт. | 12 | 1.2 |  |\n"
                + "  |  | ДПО-40 IP65 с блоком |  |  | технологии |  |  |  |  |\n"
                + "  |  | аварийного питания |  |  |  |  |  |  |  |\n"
                + "  | 2 | Кабель ВВГнг(А)-LS 3x1,5 | ВВГнг(А)- |  | Кольчугино | м |  |  | по месту |\n"
                + "  |  |  | LS |  |  |  |  |  |  |\n"
                + "  | 3 | Выключатель автоматический | iC60N- | A9F74110 | Schneider Electric | шт. | 7 | 0.13 |  |\n"
                + "  |  |  | C10/1P |  |  |  |  |  |  |\n", output);
        }

        [Fact]
        public void WithoutTheLibraryNeitherCommandDraws()
        {
            File.Delete(Library);
            // Both messages appear although the input holds no file name, so od stops before its
            // file prompt; otherwise it would have read sp as its answer.
            string output = Run("od\nsp\n");
            Assert.Contains("Отсутствует файл источника баз блоков! Работа прекращена.", output);
            Assert.Contains("Отсутствует файл источника стиля таблиц! Работа прекращена.", output);
            Assert.True(DrawingIsEmpty());
        }

        /// <summary>
        /// Giving the library, a text file, as the scheme makes loading fail. An empty line cancels
        /// od's file dialog or, after a good scheme, sp's point prompt. For the cancels the
        /// expected message is empty, which Contains always finds, so only the empty drawing is
        /// checked.
        /// </summary>
        [Theory]
        [InlineData("od\nEEL.dwg\n", "Ошибка загрузки файла однолинейной схемы")]
        [InlineData("sp\nEEL.dwg\n", "Ошибка загрузки файла с однолинейными схемами")]
        [InlineData("od\n\n", "")]
        [InlineData("sp\nscheme.bin\n\n", "")]
        public void ABadSchemeOrACancelDrawsNothing(string input, string message)
        {
            // The inputs hold bare file names, widened here to paths in the test folder.
            string output = Run(input.Replace("EEL.dwg", Path.Combine(Folder, "EEL.dwg")).Replace("scheme.bin", Scheme));
            Assert.Contains(message, output);
            Assert.True(DrawingIsEmpty());
        }

        [Fact]
        public void AMissingTableStyleLeavesNothingOfTheCommand()
        {
            File.WriteAllLines(Library, File.ReadAllLines(Library).Where(l => !l.StartsWith("TABLESTYLE")));
            string output = Run("od\n" + Scheme + "\n0,0\nsp\n" + Scheme + "\n0,0\n");
            Assert.Contains("Отсутствует стиль таблицы spA3 - работа прекращена.", output);
            Assert.True(DrawingIsEmpty());
        }
    }
}
