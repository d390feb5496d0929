/*
 * Checks FavouriteManager's stored favourite values on its shared instance. A saved value survives
 * Reset. An activation gives the top value to the ids collected between BeginLicenseActivation and
 * EndLicenseActivation and clears other positive values. Each test uses its own id prefix, so
 * values left by one test never meet another's.
 */
using Lic3Lib;
using System.Collections.Generic;
using System.Reflection;
using Xunit;

namespace Lic3Conf.Tests
{
    public class FavouriteTests
    {
        private static HashSet<string> ActivatedIds()
        {
            // Reads the manager's private set of activated ids by reflection; this throws if the
            // field is renamed.
            return (HashSet<string>)typeof(FavouriteManager).GetField("_activatedLicIds", BindingFlags.NonPublic | BindingFlags.Instance)
                                                           .GetValue(FavouriteManager.Instance);
        }

        [Fact]
        public void SavedValueIsReadBackAfterTheCacheIsEmptied()
        {
            FavouriteManager.Instance.SaveFavouriteValue("save:1:7", 42);
            // Reset empties the cache, so the value must come back from storage.
            FavouriteManager.Instance.Reset();
            Assert.Equal(42, FavouriteManager.Instance.LoadFavouriteValue("save:1:7"));
        }

        [Fact]
        public void ActivationMakesTheActivatedIdsFavouriteAndClearsOtherPositiveValues()
        {
            IO.Instance.SetFavourite_forLicense(50, "end:1:7");
            IO.Instance.SetFavourite_forLicense(-100, "end:2:7");
            IO.Instance.SetFavourite_forLicense(0, "end:3:7");
            FavouriteManager.Instance.BeginLicenseActivation();
            // AddActivatedId builds the id with Flip.CreateId, and Flip does not load under Mono
            // (its brushes need WPF): the id is put in its set as AddActivatedId would put it.
            ActivatedIds().Add("end:4:7");
            FavouriteManager.Instance.EndLicenseActivation();

            // The positive 50 drops to 0, the negative and zero values stay, and the activated id
            // gets 100.
            Assert.Equal(0, FavouriteManager.Instance.LoadFavouriteValue("end:1:7"));
            Assert.Equal(-100, FavouriteManager.Instance.LoadFavouriteValue("end:2:7"));
            Assert.Equal(0, FavouriteManager.Instance.LoadFavouriteValue("end:3:7"));
            Assert.Equal(100, FavouriteManager.Instance.LoadFavouriteValue("end:4:7"));
        }

        [Fact]
        public void ActivationWithNothingActivatedChangesNothing()
        {
            IO.Instance.SetFavourite_forLicense(60, "none:1:7");
            FavouriteManager.Instance.BeginLicenseActivation();
            // With an empty set, EndLicenseActivation leaves a positive value as it was.
            FavouriteManager.Instance.EndLicenseActivation();
            Assert.Equal(60, FavouriteManager.Instance.LoadFavouriteValue("none:1:7"));
        }
    }
}
