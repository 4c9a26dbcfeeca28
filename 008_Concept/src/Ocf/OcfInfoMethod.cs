/*
 * Exposes a container method as an item whose parameter list is parsed from the name text given to
 * CreateProperty and kept as OcfParams components. ManageMethodName separates the display name
 * from the parameters and subscribes to each parameter's changes. A parameter change marks the
 * cached argument array stale and refreshes DisplayOcfPath. Args rebuilds that array from the
 * parameter values on demand, and AskEvaluate pushes it to the underlying OcfConceptMethod before
 * evaluating. The method's change handler turns its live value, a null result or its last error
 * into the Value string.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using Ocf;
using Concept.Utils;
using Concept.Model;

namespace Concept.Ocf
{
    public class OcfInfoMethod : OcfInfoItem
    {
        #region Fields

        /// <summary>
        /// Shown in Value when the method reports a null live value.
        /// </summary>
        private const string NullOrVoidValue = "<void>";

        private string _value;

        /// <summary>
        /// Set by any parameter change; it tells the Args getter to rebuild its cached array.
        /// </summary>
        private bool _paramsChanged;
        /// <summary>
        /// Cached argument array; it is null until the first read or assignment.
        /// </summary>
        private object[] _args;

        private OcfConceptMethod<string> _method;

        #endregion

        public OcfInfoMethod()
        {
            // Only removals are handled here; handlers are attached in ManageMethodName.
            this.Params.CollectionChanged += new NotifyCollectionChangedEventHandler(Params_CollectionChanged);
        }

        #region Public Properties

        public string Value
        {
            get { return _value; }
        }

        #endregion
        #region Private Methods

        void _method_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LiveValue")
            {
                // A null result is shown as the void marker, so Value does not become null after
                // an evaluation.
                if (_method.LiveValue != null)
                {
                    _value = _method.LiveValue;
                }
                else
                {
                    _value = NullOrVoidValue;
                }

                this.HasError = false;

                this.DoPropertyValueChanged();
            }
            else if (e.PropertyName == "LastError")
            {
                // A LastError change while no error is present is ignored, which keeps the
                // previous value.
                if (_method.HasError)
                {
                    _value = _method.LastError;

                    this.HasError = true;
                    this.DoPropertyValueChanged();
                }
            }
        }

        #endregion
        #region Override Properties

        public override string DisplayOcfPath
        {
            get
            {
                // Builds the form Owner\Name(v1,v2). For OwnerPath A, DisplayName Move and
                // parameter values 1 and 2, the result is A\Move(1,2). With no parameters the loop
                // never runs and Params[0] is not read, so the result is A\Move().
                string result = OwnerPath + "\\" + this.DisplayName;
                result += "(";

                foreach (OcfParams p in this.Params)
                {
                    // A comma goes before every parameter except the one at index 0, compared by
                    // reference.
                    if (p != this.Params[0]) result += ",";

                    result += p.Value;
                }

                result += ")";

                return result;
            }
        }

        public void Initialize(string path, string ocfNamespace, object[] args)
        {
            this.Namespace = ocfNamespace;

            this.OcfPath = path;
            this.CreateHierachy();

            // Args is assigned last because its setter, for a non-null array, dereferences
            // _method.
            this.Args = args;
        }


        #endregion
        #region Public Properties

        public object[] Args
        {
            get
            {
                // The array is rebuilt only when nothing is cached or a parameter has changed. For
                // example, parameters with values 3 and x yield a two-element array holding "3"
                // and "x".
                if (_args == null || _paramsChanged)
                {
                    _args = new object[Params.Count];
                    int i = 0;

                    foreach (OcfParams op in Params)
                    {
                        _args[i] = Params[i++].Value;
                    }

                    _paramsChanged = false;
                }

                return _args;
            }
            set
            {
                // A null array is ignored. Otherwise the length must equal Params.Count, or
                // NotSupportedException is thrown.
                if (value != null)
                {
                    if (value.Count() == Params.Count)
                    {
                        int i = 0;

                        foreach (OcfParams op in this.Params)
                        {
                            // Elements that are not strings become null parameter values because
                            // of the as cast.
                            op.Value = value[i++] as string;
                        }

                        _method.Args = value;
                        // _args takes the method's array. Parameter values that changed above fire
                        // their change events, so when handlers are attached the next read
                        // rebuilds the array from the parameter strings.
                        _args = _method.Args;
                    }
                    else throw new NotSupportedException("Args not compatible.");
                }
            }
        }

        #endregion

        #region Override Properties

        public override global::Ocf.MemberType MemberType
        {
            get { return global::Ocf.MemberType.Method; }
        }

        public override OcfConceptMember OcfMember
        {
            get { return _method; }
        }

        #endregion 


        public override void AskEvaluate()
        {
            // Pushes the current arguments, including any parameter edits made since the last
            // assignment, before the base evaluation runs.
            _method.Args = Args;
            base.AskEvaluate();
        }

        #region Calculated Properties

        public bool HasParams
        {
            get { return Params.Count > 0; }
        }

        #endregion
        #region ConceptSerialized Properties


        [ConceptAutoCreate]
        public ConceptStaticList<OcfParams> Params { get; protected set; }

        #endregion


        protected override void CreateProperty(ConceptContainer container, string name)
        {
            // The name ManageMethodName returns is used for the member's unique name and its
            // Definition.
            string s = ManageMethodName(name);

            _method = new OcfConceptMethod<string>();
            _method.Name = container.GenerateUniqueName(_method, s);
            _method.Definition = s;

            container.Add(_method);

            _method.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(_method_PropertyChanged);

            IsActive = true;

            // The getter builds the array from the parameters that ManageMethodName has just set
            // up.
            _method.Args = this.Args;
            // Localized placeholder shown until the first live value or error arrives.
            _value = Intl.Text("Concept.Ocf.OcfInfoItem.NeverEvaluated", "<never evaluated>");
        }

        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (_method != null)
            {
                _method.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(_method_PropertyChanged);
            }
        }

        #region Private Methods

        private string ManageMethodName(string name)
        {
            string s = null;
            string s2 = name;

            StringUtils.Extract(out s, ref s2, "(");

            // The s produced by the first Extract becomes DisplayName, whose text this method
            // returns.
            this.DisplayName = new IntlText(s);

            // Parameters are parsed from the name only when none exist yet. Existing parameters
            // keep their values and only have their handlers re-attached.
            if (this.Params.Count == 0 && s2 != String.Empty)
            {
                StringUtils.Extract(out s, ref s2, ")");
                s2 = s;

                while (s2 != String.Empty)
                {
                    StringUtils.Extract(out s, ref s2, ",");
                    // Duplicates are checked with Find before adding; a repeated piece throws
                    // NotSupportedException and stops parsing.
                    if (Params.Find(s) == null)
                    {
                        OcfParams o = Params.AddNewElement(s.Trim()) as OcfParams;
                        RegisterPropertyChanged(o);
                    }
                    else
                    {
                        throw new NotSupportedException("OcfInfoMethod cannot manage methods with duplicated parameters.\nEach parameter must have a unique name.");
                    }
                }
            }
            else
            {
                foreach (OcfParams p in this.Params)
                {
                    // Removing before adding leaves each parameter with one handler, even if one
                    // was already attached.
                    UnregisterPropertyChanged(p);
                    RegisterPropertyChanged(p);
                }
            }
            return this.DisplayName.ToString();
        }

        private void Params_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Detaching from removed parameters stops them from marking Args stale or refreshing
            // DisplayOcfPath.
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (OcfParams p in e.OldItems.OfType<OcfParams>())
                {
                    UnregisterPropertyChanged(p);
                }
            }
        }

        private void RegisterPropertyChanged(OcfParams param)
        {
            param.PropertyChanged += new PropertyChangedEventHandler(param_PropertyChanged);
        }

        private void UnregisterPropertyChanged(OcfParams param)
        {
            param.PropertyChanged -= new PropertyChangedEventHandler(param_PropertyChanged);
        }

        void param_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Marks the cached Args stale and signals DisplayOcfPath, whose text embeds the
            // parameter values.
            _paramsChanged = true;
            DoPropertyChanged("DisplayOcfPath");
        }
        #endregion
    }


    public class OcfParams : ConceptComponent, INotifyPropertyChanged
    {
        private string _value;

        public OcfParams()
        {
            // Starts as an empty string, so a new parameter contributes "" rather than null to
            // Args and DisplayOcfPath.
            this.Value = string.Empty;
        }

        #region ConceptSerialized Properties

        [ConceptSerialized]
        public string Value
        {
            get { return _value; }
            set
            {
                // Assigning an equal value raises no change, so subscribers such as OcfInfoMethod
                // see nothing.
                if (_value != value)
                {
                    _value = value;
                    this.DoPropertyChanged("Value");
                }
            }
        }

        #endregion
    }
}
