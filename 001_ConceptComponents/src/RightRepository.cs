using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Concept.Utils;
using Concept.Model;

namespace Concept.Components
{
	/// <summary>
	/// The Concept Rights Repository.
	/// </summary>
	[ConceptRoot(true)]
	[ConceptVisible(true)]
	[IntlConceptCategory("Concept.Components.Category", "Concept")] 
	[IntlConceptName("Concept.Components.RightsRepository.Name", "Rights Repository")]
	[ConceptSmallImage(typeof(RightRepository), "Images/Repository16x16.png")]
	[ConceptLargeImage(typeof(RightRepository), "Images/Repository32x32.png")]
	public class RightRepository: ConceptComponent
	{
		#region [Implementation]
		private static RightRepository _instance;

		/// <summary>
		/// The Concept SubFolder for this rights file for the current application.
		/// </summary>
		public const string DefaultFolder = "Rights";

		/// <summary>
		/// The CurrentUser property name.
		/// </summary>
		public const string CurrentUserPropertyName = "CurrentUser",

							/// <summary>
		/// The CurrentBaseUser property name.
		/// </summary>
							CurrentBaseUserPropertyName = "CurrentBaseUser";

		private BaseUser _currentBaseUser;

		private string _fileName;

		/// <summary>
		/// The static singleto instance.
		/// </summary>
		public static RightRepository Instance
		{
			get
			{
				return _instance ?? (_instance = new RightRepository());
			}
		}
		private RightRepository()
		{
			this._fileName = this.DefaultFileName;
		}

		/// <summary>
		/// The full path of the rights file.
		/// </summary>
		public string FilePath
		{
			get { return System.IO.Path.Combine(ConceptUtilsUtils.ApplicationDataPath, DefaultFolder, this._fileName); }
		}

		/// <summary>
		/// The default rights file name, based on the application name.
		/// </summary>
		public string DefaultFileName
		{
			// The application name's extension is replaced, e.g. "App.exe" gives "App.cxml".
			get { return System.IO.Path.ChangeExtension(ConceptUtilsUtils.ApplicationName, ".cxml"); }
		}

		/// <summary>
		/// Initialize's the <see cref="RightRepository"/> based on the provided enumeration.
		/// </summary>
		/// <param name="featuresEnum"></param>
		/// <remarks>
		/// <see cref="Right"/>
		/// </remarks>
		public void Initialize(Type featuresEnum)
		{
			// Reuses the current file name, which is the default or the name from an earlier
			// Initialize call.
			this.Initialize(featuresEnum, this._fileName);
		}

		/// <summary>
		/// Initialize's the <see cref="RightRepository"/> based on the provided enumeration.
		/// </summary>
		/// <param name="featuresEnum"></param>
		/// <remarks>
		/// <see cref="Right"/>
		/// </remarks>
		public void Initialize(Type featuresEnum, string fileName)
		{
			// Only a name with no extension gets ".cxml"; a name with another extension is kept as
			// given.
			if (!System.IO.Path.HasExtension(fileName))
				fileName += ".cxml";
			var features = new List<string>();
			// A type that is not an enum gives an empty feature list. Any loaded rights are then
			// cleared in memory, nothing is added and nothing is saved.
			if (typeof(Enum).IsAssignableFrom(featuresEnum))
			{
				features.AddRange(Enum.GetNames(featuresEnum));
			}
			this.Initialize(features, fileName);
		}

		/// <summary>
		/// Initialize's the <see cref="RightRepository"/> based on the provided list of rights features.
		/// </summary>
		/// <param name="features"></param>
		/// <remarks>
		/// <see cref="Right"/>
		/// </remarks>
		public void Initialize(IEnumerable<string> features)
		{
			this.Initialize(features, this._fileName);
		}

		/// <summary>
		/// Initialize's the <see cref="RightRepository"/> based on the provided list of rights features.
		/// </summary>
		/// <param name="features"></param>
		/// <remarks>
		/// <see cref="Right"/>
		/// </remarks>
		public void Initialize(IEnumerable<string> features, string fileName)
		{
			if (!System.IO.Path.HasExtension(fileName))
				fileName += ".cxml";

			this._fileName = fileName;
			// _fileName must be set before this line, because FilePath reads it. The file is
			// loaded only when the folder already exists; otherwise the folder is created and
			// rights start from what is in memory.
			var repositoryPath = System.IO.Path.GetDirectoryName(this.FilePath);

			//Check if the right repository exists
			//If yes then check if the current right in the repository are consistent
			if (Directory.Exists(repositoryPath))
			{
				//If exists then load
				this.Load();
			}
			else
			{
				//If not exists then create an empty
				Directory.CreateDirectory(repositoryPath);
			}

			//If there are some existing rights not defined in the current iteration
			//Then clear the repository before initializing it
			for (int i = 0; i < this.Rights.Count; i++)
			{
				// Any stored right that is no longer declared empties the whole list, not just
				// that entry. The loop below then re-adds every declared name, so the file is
				// saved afresh.
				if (!features.Contains(this.Rights[i].Name))
				{
					this.Rights.Clear();
					break;
				}
			}

			//Update or complete with new rights
			bool someChanges = false;
			foreach (var rightName in features)
			{
				// A name already present is skipped, so repeated names in features add one right.
				if (this.Rights.All((right) => right.Name != rightName))
				{
					this.Rights.AddNew<Right>(rightName);
					someChanges = true;
				}
			}

			//Only save if we have some changes
			//Save the modifications/creation to the right file
			if (someChanges)
			{
				// This also runs on a first start, when every declared right is new and the file
				// is written for the first time.
				this.Save();
				Console.WriteLine("[Concept Diagnostic] The Concept Right file is not consistent to the application declared rights. Please reconfigure-it.");
				ConceptUtilsUtils.WriteDiagnostic("The Concept Right file is not consistent to the application declared rights. Please reconfigure-it.");
			}
		}

		/// <summary>
		/// The Rights in the repository.
		/// </summary>
		[ConceptAutoCreate]
		public Rights Rights { get; protected set; }

		/// <summary>
		/// The Groups in the repository.
		/// </summary>
		[ConceptAutoCreate]
		public Groups Groups { get; protected set; }

		/// <summary>
		/// The Users in the repository.
		/// </summary>
		[ConceptAutoCreate]
		public Users Users { get; protected set; }

		/// <summary>
		/// Gets the current logged in Concept User.
		/// </summary>
		/// <remarks>
		/// This value is used to check if the user has logged in and is used for access check
		/// as reference object.
		/// A null value is considered as unlogged but not ncessarily an error.
		/// It is a status value that may block or not some features availability.
		/// </remarks>
		public ConceptUser CurrentUser
		{
			// This is null when the signed-in BaseUser is not a ConceptUser, so
			// HasCurrentUserRight returns false for such a user.
			get { return this.CurrentBaseUser as ConceptUser; }
			private set { this.CurrentBaseUser = value; }
		}

		/// <summary>
		/// Event raised when CurrentUser changes.
		/// </summary>
		/// <remarks>
		/// The value <c>null</c> may be sent for log out.
		/// </remarks>
		public event EventHandler CurrentUserChanged;

		/// <summary>
		/// Gets the current logged in Concept User.
		/// </summary>
		/// <remarks>
		/// This value is used to check if the user has logged in and is used for access check
		/// as reference object.
		/// A null value is considered as unlogged but not ncessarily an error.
		/// It is a status value that may block or not some features availability.
		/// </remarks>
		public BaseUser CurrentBaseUser
		{
			get { return this._currentBaseUser; }
			private set
			{
				// The check compares references, so setting the same user again raises no events.
				// Both property names are raised because CurrentUser is derived from this value.
				if (this._currentBaseUser != value)
				{
					this._currentBaseUser = value;
					DoPropertyChanged(CurrentBaseUserPropertyName);
					DoPropertyChanged(CurrentUserPropertyName);
					if (this.CurrentUserChanged != null)
					{
						// The argument carries the new user, or null on logout.
						this.CurrentUserChanged(this, new Utils.EventArgs<BaseUser>(this._currentBaseUser));
					}
				}
			}
		}

		/// <summary>
		/// Tries to login a user based on its username and password.
		/// </summary>
		/// <param name="username"></param>
		/// <param name="password"></param>
		/// <returns><see cref="LoginResult"/></returns>
		/// <remarks><see cref="CurrentUser"/></remarks>
		public LoginResult Login(string username, string password)
		{
			// Empty values are checked in this order, so an empty username and password give
			// BadUsername.
			if (string.IsNullOrEmpty(username)) return LoginResult.BadUsername;
			if (string.IsNullOrEmpty(password)) return LoginResult.BadPassword;

			foreach (BaseUser user in this.Users)
			{
				// The first user whose name matches decides the result. A wrong password returns
				// BadPassword without trying later users of the same name.
				if (string.Compare(user.Name, username, StringComparison.InvariantCulture) == 0)
				{
					// A failed login leaves the current user unchanged.
					if (user.Password.Check(password))
					{
						this.CurrentBaseUser = user;
						return LoginResult.Success;
					}
					return LoginResult.BadPassword;
				}
			}
			return LoginResult.BadUsername;
		}

		/// <summary>
		/// Tries to login a user based on its username and password.
		/// </summary>
		/// <param name="username"></param>
		/// <param name="password"></param>
		/// <param name="isCaseSensitive"></param>
		/// <returns><see cref="LoginResult"/></returns>
		/// <remarks><see cref="CurrentUser"/></remarks>
		public LoginResult Login(string username, string password, bool isCaseSensitive)
		{
			if (string.IsNullOrEmpty(username)) return LoginResult.BadUsername;
			if (string.IsNullOrEmpty(password)) return LoginResult.BadPassword;

			foreach (BaseUser user in this.Users)
			{
				// When case is ignored, the first name that matches regardless of case wins.
				bool identified = isCaseSensitive ?
					string.Compare(user.Name, username, StringComparison.InvariantCulture) == 0 :
					string.Compare(user.Name, username, StringComparison.InvariantCultureIgnoreCase) == 0;
				if (identified)
				{
					if (user.Password.Check(password))
					{
						this.CurrentBaseUser = user;
						return LoginResult.Success;
					}
					return LoginResult.BadPassword;
				}
			}
			return LoginResult.BadUsername;
		}

		/// <summary>
		/// Logout the <see cref="CurrentUser"/>
		/// </summary>
		public void Logout()
		{
			this.CurrentBaseUser = null;
		}

		/// <summary>
		/// Indicates if the current user has access to the specified right.
		/// </summary>
		/// <param name="right"></param>
		/// <returns><c>true</c> if the current user has access or <c>false</c> if not.</returns>
		public bool HasCurrentUserRight(string right)
		{
			if (this.CurrentUser != null)
			{
				if (CurrentUser.HasRight(right))
					return true;
				// Direct rights are checked first; any one group that grants the right is enough.
				foreach (var group in this.GetUserGroups(CurrentUser))
				{
					if (group.HasRight(right))
						return true;
				}
				return false;
			}
			return false;
		}

		/// <summary>
		/// Saves the repository to its file.
		/// </summary>
		public void Save()
		{
			this.SaveToFile(this.FilePath);
		}

		private void Load()
		{
			if (File.Exists(this.FilePath))
			{
				using (StreamReader reader = new StreamReader(this.FilePath))
				{
					string contents = reader.ReadToEnd();
					// An empty file is skipped and the previous diagnostic stays.
					if (!string.IsNullOrEmpty(contents))
					{
						new XmlDataStore().Xml = contents;
						var message = new Utils.MessageCollection();
						this.LoadFromFile(this.FilePath, message);
						if (message.Count > 0)
						{
							this.DefineDiagnostic(message.Text);
						}
						else
						{
							this.DefineDiagnostic(string.Empty);
						}
					}
				}
			}
		}

		private void DefineDiagnostic(string message)
		{
			this.DiagnosticMessage = message;
			// An empty message clears the diagnostic without raising an error.
			if (message != string.Empty)
			{
				//Notify the controller
				ConceptComponentController.RiseError(this, message);
			}
		}

		#endregion
		#region [Utility without side effects]

		private IEnumerable<ConceptUserGroup> GetUserGroups(ConceptUser user)
		{
			foreach (ConceptUserGroup group in this.Groups)
			{
				foreach (ConceptUser  u in group.Users)
				{
					// Membership is matched by name with an ordinal, case-sensitive test, not by
					// reference.
					if (user.Name == u.Name)
					{
						yield return group;
						// Stops at the first match so each group is yielded at most once.
						break;
					}
				}
			}
		}
	 
		#endregion
	}
}
