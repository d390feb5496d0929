/*
 * Checks which module names ModIdDb gives a licence for its language bits, and how it names
 * language bits and country indices. Db builds a table with a German-only module, a generic module
 * and a module for all languages.
 */
using System.Collections;
using System.Globalization;
using System.Linq;
using Xunit;

namespace Lic3Conf.Tests
{
    public class ModIdDbTests
    {
        private const ulong German = 1, English = 2;

        private static BitArray Bits(ulong mask)
        {
            // BitConverter lays the mask out byte by byte, little-endian on the usual platforms,
            // so bit i of the array is bit i of the mask: German is bit 0 and English bit 1.
            return new BitArray(System.BitConverter.GetBytes(mask));
        }

        private static ModIdDb Db()
        {
            ModIdDb db = new ModIdDb();
            db.AddText_withId_inLanguages("German module", 7, new string[] { "de" });
            db.AddText_withId_inLanguages("Generic module", 20, new string[] { ModIdDb.Generic });
            // With no languages given, the module shows for every language.
            db.AddText_withId_inLanguages("Module for all", 2);
            return db;
        }

        [Fact]
        public void LicenceSeesTheModulesOfItsLanguages()
        {
            // The German bit shows the German and the all-language module, in the order of the
            // ids; the English bit shows only the latter.
            Assert.Equal(new[] { "German module", "Module for all" },
                         Db().GetDisplayNamesOfModules_forLanguages(new uint[] { 7, 20, 2 }, Bits(German)));
            Assert.Equal(new[] { "Module for all" },
                         Db().GetDisplayNamesOfModules_forLanguages(new uint[] { 7, 20, 2 }, Bits(English)));
        }

        [Fact]
        public void LanguageFreeLicenceSeesTheGenericModules()
        {
            // With 100504 among the ids, the generic module shows instead of the German one
            // although the German bit is set.
            Assert.Equal(new[] { "Generic module", "Module for all" },
                         Db().GetDisplayNamesOfModules_forLanguages(new uint[] { 100504, 7, 20, 2 }, Bits(German)));
        }

        [Fact]
        public void LanguagesAreNamedByTheirBits()
        {
            Assert.Equal(new[] { new CultureInfo("de").DisplayName, new CultureInfo("en-GB").DisplayName },
                         ModIdDb.GetDisplayNameOfLanguages(Bits(German | English)));
        }

        [Fact]
        public void CountryByIndex()
        {
            // Index 1 names Germany; 0 and 99 fall back to the given default.
            Assert.Equal(new RegionInfo("DE").DisplayName, ModIdDb.GetDisplayText_forCountry_orDefault(1, "none"));
            // "SP" names no region.
            Assert.Equal("yug", ModIdDb.GetDisplayText_forCountry_orDefault(23, "none"));
            Assert.Equal("none", ModIdDb.GetDisplayText_forCountry_orDefault(0, "none"));
            Assert.Equal("none", ModIdDb.GetDisplayText_forCountry_orDefault(99, "none"));
        }
    }
}
