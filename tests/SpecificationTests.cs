/*
 * Calls the add-in's text wrapping (mySplitFunction), specification row builder (Specification)
 * and MyApp's assembly resolver directly, without the console. Cell widths are built from
 * TextRenderer measurements in the font below, so they track what the wrapping code measures. The
 * assembly attribute turns off xUnit's parallel runs for the whole test assembly, since
 * CommandTests swaps the process-wide console streams and rewrites the shared library file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows.Forms;
using EE_LightingVarDLL;
using Xunit;
using AddIn = EE_LightingForACAD.EE_LightingForACAD;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EE_LightingForACAD.Tests
{
    public class SpecificationTests
    {
        // The font that Specification measures with
        static readonly Font font = new Font("Arial", 3f);

        /// <summary>
        /// MeasureText gives pixels; the tests use Width(s) + 1 as a cell width that s just fits.
        /// </summary>
        static int Width(string text) { return TextRenderer.MeasureText(text, font).Width; }

        [Fact]
        public void TextIsWrappedToTheWidthAndTooWideWordsAreSplitAtTheNextSeparator()
        {
            // Width("aaa bbb") + 1 holds "aaa bbb" but not "aaa bbb ccc", so the first case breaks
            // at the second space.
            Assert.Equal(new[] { "aaa bbb", "ccc" }, AddIn.mySplitFunction("aaa bbb ccc", Width("aaa bbb") + 1, font, ' '));
            // "aaaa-bbbb" is wider than the cell: split at '-', which stays on the first piece
            Assert.Equal(new[] { "aaaa-", "bbbb", "cc" }, AddIn.mySplitFunction("aaaa-bbbb cc", Width("aaaa-") + 1, font, ' '));
            // no separator left: the word stays whole
            Assert.Equal(new[] { "aaaaaaaa" }, AddIn.mySplitFunction("aaaaaaaa", Width("aaa"), font, ' '));
        }

        [Fact]
        public void OnlyTheFirstRowOfAnItemCarriesItsNumberUnitQuantityAndWeight()
        {
            // Only spDescription is small, so only firstLine wraps; the other columns are 500
            // wide.
            SetUp su = new SetUp { spDescription = Width("aaa bbb") + 1, spName = 500, spArticle = 500, spMaker = 500, spRemark = 500 };
            List<Unit> spec = new List<Unit>
            {
                new Unit { num = "1", firstLine = "aaa bbb ccc", name = "N", code = "C", maker = "M", measurement = "шт.", quantity = 2, weght = "0.5", note = "R" },
                new Unit { num = "2", firstLine = "ddd", name = "", code = "", maker = "", measurement = "м", quantity = 0, weght = "0.1", note = "" },
            };
            string[] rows = AddIn.Specification(spec, su)
                .Select(l => string.Join("|", l.num, l.firstLine, l.name, l.code, l.maker, l.measurement, l.quantity, l.weight, l.note)).ToArray();
            // Item 1 gives two rows, the second holding only "ccc". Item 2, with quantity 0, shows
            // neither quantity nor its weight 0.1.
            Assert.Equal(new[] { "1|aaa bbb|N|C|M|шт.|2|0.5|R", "|ccc|||||||", "2|ddd||||м|||" }, rows);
        }

        [Fact]
        public void TheResolverGivesBackOnlyALoadedAssemblyOfExactlyTheRequestedName()
        {
            new AddIn.MyApp().Initialize();
            // A dynamic assembly is loaded but can't be found on disk, so only the resolver can answer
            AssemblyBuilder loaded = AppDomain.CurrentDomain.DefineDynamicAssembly(
                new AssemblyName("ResolverProbe") { Version = new Version(1, 0, 0, 0) }, AssemblyBuilderAccess.Run);
            Assert.Same(loaded, Assembly.Load(loaded.FullName));
            Assert.Throws<FileNotFoundException>(() => Assembly.Load("ResolverProbe, Version=2.0.0.0, Culture=neutral, PublicKeyToken=null"));
        }
    }
}
