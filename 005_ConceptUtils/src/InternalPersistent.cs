namespace Concept.Utils
{
    /// <summary>
    /// Keeps a persistence file
    /// </summary>
    public class InternalPersistent : XmlDataStore
    {
        /// <summary>
        /// Number of milliseconds after any change before saving changes
        /// </summary>
        private const int ChangeSaveDelay = 1000;

        /// <summary>
        /// Number of milliseconds between saves
        /// </summary>
        private const int InterSaveDelay = 30000;

        /// <summary>
        /// the name of the persistent object
        /// </summary>
        private string _name;

        /// <summary>
        /// Counts the time elapsed since the last save
        /// </summary>
        private DownTimer _lastSaveDownTimer;

        /// <summary>
        /// Counts the time elapsed since the last change
        /// </summary>
        private DownTimer _lastChangeDownTimer;

        /// <summary>
        /// Creates a new Persistent object that saves to a XML file
        /// </summary>
        public InternalPersistent(string name)
        {
            _name = name;
            _lastSaveDownTimer = new DownTimer();
            _lastChangeDownTimer = new DownTimer();
        }

        /// <summary>
        /// The name of the persistent
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Save the contents of the persistent to a file
        /// </summary>
        public void SaveToFile(string fileName)
        {
            Changed = false;

            base.SaveToFile(fileName);

            // The 30 s save interval starts again after each save.
            _lastSaveDownTimer.Time = InterSaveDelay;
        }

        /// <summary>
        /// Returns true if we should save the persistent at this moment
        /// </summary>
        public bool ShouldSave
        {
            // Saving is due only when at least 30 s have passed since the last save and at least 1
            // s since the last change. A burst of edits therefore saves once, 1 s after it stops,
            // at most every 30 s.
            get { return (_lastSaveDownTimer.Elapsed && _lastChangeDownTimer.Elapsed); }
        }

        /// <summary>
        /// Called everytime a change has been detected
        /// </summary>
        protected override void OnChange()
        {
            base.OnChange();

            // Every change restarts the 1 s quiet period, so continuous changes keep putting off
            // the save.
            _lastChangeDownTimer.Time = ChangeSaveDelay;
        }
    }
}
