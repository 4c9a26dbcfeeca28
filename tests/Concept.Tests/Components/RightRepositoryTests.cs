/*
 * Checks RightRepository, the singleton that holds users, groups and rights. It checks login
 * results, the CurrentUserChanged event, rights given directly or through a group after a save and
 * reload, and how a corrupted rights file is reported. Each test first calls FreshRepository. This
 * logs out, empties the users and groups and initializes again from a per-test file, so no state
 * from the shared singleton carries over. Handlers added to the singleton or to the static
 * ConceptComponentController.OnError are removed in finally blocks, because both outlive the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Concept.Components;
using Concept.Utils;
using Xunit;

namespace Concept.Tests.Components
{
    public enum TestRights { Edit, Admin }

    /// <summary>RightRepository.Instance is a singleton: its tests run one after another in this class.</summary>
    public class RightRepositoryTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own temp folder and
        /// rights file.
        /// </summary>
        readonly string _file = Path.Combine(TestFolder.Create(), "rights.cxml");

        /// <summary>
        /// The order matters: Logout runs before the users are cleared, so CurrentUser cannot point
        /// at a removed user. Initialize runs last, on empty collections, so it builds the rights
        /// from TestRights and loads whatever the test's file holds.
        /// </summary>
        RightRepository FreshRepository()
        {
            var repository = RightRepository.Instance;
            repository.Logout();
            repository.Users.Clear();
            repository.Groups.Clear();
            repository.Initialize(typeof(TestRights), _file);
            return repository;
        }

        /// <summary>
        /// First throws InvalidOperationException if Initialize produced no right with this name.
        /// </summary>
        Right RightNamed(RightRepository repository, string name)
        {
            return repository.Rights.First(r => r.Name == name);
        }

        [Fact]
        public void LoginGivesResultPerCaseAndLogoutClearsCurrentUser()
        {
            var repository = FreshRepository();
            repository.Users.AddNew<ConceptUser>("alice").ChangePassword("secret");
            var changes = new List<BaseUser>();
            // The cast assumes the event passes EventArgs<BaseUser>; a null Value stands for "no
            // user".
            EventHandler handler = (s, e) => changes.Add(((EventArgs<BaseUser>)e).Value);
            repository.CurrentUserChanged += handler;
            try
            {
                // A failed login leaves CurrentUser null, as the next line checks.
                Assert.Equal(LoginResult.BadPassword, repository.Login("alice", "wrong"));
                Assert.Null(repository.CurrentUser);
                Assert.Equal(LoginResult.BadUsername, repository.Login("bob", "secret"));
                Assert.Equal(LoginResult.BadPassword, repository.Login("alice", ""));
                // With the default last argument, the name must match in case: "ALICE" is an
                // unknown user, not a bad password.
                Assert.Equal(LoginResult.BadUsername, repository.Login("ALICE", "secret"));

                // Passing false makes the name match "alice"; CurrentUser keeps the stored
                // spelling.
                Assert.Equal(LoginResult.Success, repository.Login("ALICE", "secret", false));
                Assert.Equal("alice", repository.CurrentUser.Name);

                repository.Logout();
                Assert.Null(repository.CurrentUser);
                // Only two changes are recorded: the four failed logins raised no event, then the
                // login gave "alice" and the logout gave null.
                Assert.Equal(new[] { "alice", null }, changes.Select(u => u == null ? null : u.Name));
            }
            finally
            {
                // Without this, the handler would keep filling a dead list during later tests on
                // the same singleton.
                repository.CurrentUserChanged -= handler;
            }
        }

        [Fact]
        public void RightsGivenDirectlyAndThroughGroupSurviveSaveAndReload()
        {
            var repository = FreshRepository();
            var alice = repository.Users.AddNew<ConceptUser>("alice");
            alice.ChangePassword("a");
            alice.RightsLink.AddReference(RightNamed(repository, "Edit"));
            var bob = repository.Users.AddNew<ConceptUser>("bob");
            bob.ChangePassword("b");
            var admins = repository.Groups.AddNew<ConceptUserGroup>("admins");
            admins.UsersLink.AddReference(bob);
            admins.RightsLink.AddReference(RightNamed(repository, "Admin"));
            repository.Save();

            // The link paths are stored encrypted, never in clear.
            Assert.DoesNotContain(@"Rights\Edit", File.ReadAllText(_file));

            // A new load of the same file.
            repository.Users.Clear();
            repository.Groups.Clear();
            // Users and groups were emptied, so any login that now succeeds proves the data came
            // from the file.
            repository.Initialize(typeof(TestRights), _file);

            Assert.Equal(LoginResult.Success, repository.Login("alice", "a"));
            Assert.True(repository.HasCurrentUserRight("Edit"));
            Assert.False(repository.HasCurrentUserRight("Admin"));
            // Logging in as bob replaces alice directly; the Edit check below shows her rights are
            // not kept.
            Assert.Equal(LoginResult.Success, repository.Login("bob", "b"));
            Assert.True(repository.HasCurrentUserRight("Admin"));
            Assert.False(repository.HasCurrentUserRight("Edit"));
            repository.Logout();
            // With no current user, every right check is false.
            Assert.False(repository.HasCurrentUserRight("Admin"));
        }

        [Fact]
        public void GroupMemberNamedBeyondLatin1KeepsTheGroupRightsAfterReload()
        {
            var repository = FreshRepository();
            // The name holds U+0141, outside Latin-1, to check that the group-to-user link
            // survives the save and reload.
            var lucja = repository.Users.AddNew<ConceptUser>("\u0141ucja");
            lucja.ChangePassword("l");
            var editors = repository.Groups.AddNew<ConceptUserGroup>("editors");
            editors.UsersLink.AddReference(lucja);
            editors.RightsLink.AddReference(RightNamed(repository, "Edit"));
            repository.Save();

            repository.Users.Clear();
            repository.Groups.Clear();
            repository.Initialize(typeof(TestRights), _file);

            Assert.Equal(LoginResult.Success, repository.Login("\u0141ucja", "l"));
            Assert.True(repository.HasCurrentUserRight("Edit"));
            repository.Logout();
        }

        [Fact]
        public void BadRightsFileIsReportedOnTheErrorChannel()
        {
            var repository = FreshRepository();
            repository.Users.AddNew<ConceptUser>("alice").ChangePassword("a");
            repository.Save();
            var text = File.ReadAllText(_file);
            var start = text.IndexOf("<Hash>", StringComparison.Ordinal);
            var end = text.IndexOf("</Hash>", StringComparison.Ordinal);
            // Keeps the Hash element but empties it: "<Hash>x</Hash>" becomes "<Hash></Hash>".
            File.WriteAllText(_file, text.Substring(0, start) + "<Hash>" + text.Substring(end));

            var errors = new List<string>();
            // OnError is static and shared by all components, so only errors sent by this
            // repository are kept.
            EventHandler<EventArgsString> handler = (s, e) => { if (s == repository) errors.Add(e.Message); };
            ConceptComponentController.OnError += handler;
            try
            {
                // The test expects Initialize to report the bad hash through OnError rather than
                // throw.
                repository.Initialize(typeof(TestRights), _file);
            }
            finally
            {
                ConceptComponentController.OnError -= handler;
            }

            Assert.Single(errors);
            Assert.Contains("Hash code in the configuration is incorrect.", errors[0]);
            // The same text is kept on the repository as DiagnosticMessage.
            Assert.Equal(errors[0], repository.DiagnosticMessage);
        }
    }
}
