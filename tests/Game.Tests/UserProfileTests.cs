/*
 * Tests that UserProfileManager keeps a registry of named players and one coded file per player
 * under the profiles directory, and that Crypter falls back to plain text. Each test gets a fresh
 * saves directory by pointing the shared GameContext saves path at it in the constructor and
 * restoring it in Dispose. The "GameContext" collection keeps xUnit from running these tests in
 * parallel with others that change that shared path.
 */
using System;
using System.IO;
using System.Text;
using Animation2;
using App;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Players' profiles as UserProfileManager keeps them: a registry of players and one file per
    /// player, each written coded through Crypter and read back through it.
    /// </summary>
    [Collection("GameContext")]
    public class UserProfileTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own empty directory.
        /// </summary>
        private readonly string mySaves = Path.Combine(Path.GetTempPath(), "profile-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string myPreviousSaves;

        public UserProfileTests()
        {
            // Kept so Dispose can restore the shared path for tests that run later.
            myPreviousSaves = GameContext.ApplicationSavesPath;
            GameContext.SetApplicationSavesPath(mySaves);
        }

        public void Dispose()
        {
            GameContext.SetApplicationSavesPath(myPreviousSaves);
            if (Directory.Exists(mySaves))
            {
                Directory.Delete(mySaves, true);
            }
        }

        [Fact]
        public void AProfileIsWrittenAndReadBack()
        {
            UserProfileManager profiles = new UserProfileManager();
            profiles.LoadUserProfilesInfo();
            // The directory is new, so there is no registry yet.
            Assert.Equal(0, profiles.GetUserCount());
            Assert.True(profiles.CreateUser("Anna"));
            Assert.True(profiles.CreateUser("Boris"));
            // Index 1 is "Boris", the second player created.
            profiles.SetCurrentUser(1);
            profiles.SetInt("coins", 250);
            profiles.SetString("title", "Спасатель");
            profiles.SetBool("seen", true);
            profiles.SaveProfile(true);

            // The file on disk is coded: the values are not readable in it.
            string file = GameContext.GetProfilesDirectory() + "/" + profiles.GetUserId(1) + ".txt";
            Assert.True(File.Exists(file));
            Assert.DoesNotContain("coins", File.ReadAllText(file));

            UserProfileManager reloaded = new UserProfileManager();
            reloaded.LoadUserProfilesInfo();
            Assert.Equal(2, reloaded.GetUserCount());
            Assert.Equal("Anna", reloaded.GetUserName(0));
            // The current player was never set on this manager, so the registry must have saved it
            // as Boris.
            Assert.Equal("Boris", reloaded.GetCurrentUserName());
            reloaded.SetCurrentUser(1);
            Assert.Equal(250, reloaded.GetInt("coins"));
            Assert.Equal("Спасатель", reloaded.GetString("title"));
            Assert.True(reloaded.GetBool("seen"));
        }

        [Fact]
        public void NamesAreUniqueAndADeletedPlayerLosesItsFile()
        {
            UserProfileManager profiles = new UserProfileManager();
            profiles.LoadUserProfilesInfo();
            Assert.True(profiles.CreateUser("Anna"));
            // A duplicate name returns false and adds nobody, as the count of 1 shows.
            Assert.False(profiles.CreateUser("Anna"));
            Assert.Equal(1, profiles.GetUserCount());

            string file = GameContext.GetProfilesDirectory() + "/" + profiles.GetUserId(0) + ".txt";
            // The file exists straight after CreateUser, before any SaveProfile.
            Assert.True(File.Exists(file));
            profiles.DeleteUser(0);
            Assert.False(File.Exists(file));
            Assert.Equal(0, profiles.GetUserCount());
        }

        [Fact]
        public void DeletingTheCurrentPlayerLeavesNothingForASaveToWrite()
        {
            UserProfileManager profiles = new UserProfileManager();
            profiles.LoadUserProfilesInfo();
            Assert.True(profiles.CreateUser("Anna"));
            Assert.True(profiles.CreateUser("Boris"));
            profiles.SetCurrentUser(1);
            // The path is taken before deleting, while index 1 still refers to Boris.
            string file = GameContext.GetProfilesDirectory() + "/" + profiles.GetUserId(1) + ".txt";
            profiles.DeleteUser(1);

            // Saving after the current player is deleted must not create the deleted player's file
            // again.
            profiles.SaveProfile(true);
            Assert.False(File.Exists(file));
            Assert.Equal(1, profiles.GetUserCount());
        }

        [Fact]
        public void AFileThatIsNotCodedIsReadAsPlainText()
        {
            Directory.CreateDirectory(mySaves);
            string path = mySaves + "/plain.txt";
            // An odd number of bytes cannot be coded text, so it is taken as it is.
            File.WriteAllText(path, "  {\"a\":1}  ", new UTF8Encoding(false));

            // The surrounding spaces are trimmed from the returned text.
            Assert.Equal("{\"a\":1}", new Crypter().DecryptStream(new TextFileWriter(path, Encoding.UTF8)));
        }
    }
}
