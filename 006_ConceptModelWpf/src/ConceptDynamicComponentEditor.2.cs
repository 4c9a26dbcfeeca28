/*
 * Lets a user choose, edit, clear or drag-drop the object held by a ConceptDynamicComponent. The
 * Component dependency property is the state that every command and drag handler reads. The three
 * commands are built on first access and run Modify, Edit and Clear, each of which throws first if
 * Component is null. The factory list is filled from the component on first need. A drop either
 * adds a new item made from the dropped element's factory or moves the element out of its source
 * container.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Concept.Utils;
using Concept.Utils.Wpf;

namespace Concept.Model.Wpf
{
	/// <summary>
	/// Registers this editor as a view for ConceptDynamicComponent, passing the name of the
	/// Component property.
	/// </summary>
	[ConceptView(typeof(ConceptDynamicComponent), ConceptDynamicComponentEditor.ComponentPropertyName)]
	public class ConceptDynamicComponentEditor : Control, System.ComponentModel.INotifyPropertyChanged, IDropTarget, IDragSource
	{
		public const string ComponentPropertyName = "Component";
		const string CanEditPropertyName = "CanEdit";

		public static readonly DependencyProperty ComponentProperty = DependencyProperty.Register(ComponentPropertyName, typeof(ConceptDynamicComponent), typeof(ConceptDynamicComponentEditor),
			new UIPropertyMetadata(null));
		public ConceptDynamicComponent Component
		{
			get { return (ConceptDynamicComponent)GetValue(ComponentProperty); }
			set { SetValue(ComponentProperty, value); }
		}

		public static readonly DependencyProperty FactoriesProperty = DependencyProperty.Register("Factories", typeof(ConceptFactories), typeof(ConceptDynamicComponentEditor),
			new UIPropertyMetadata(null));
		public ConceptFactories Factories
		{
			get { return (ConceptFactories)GetValue(FactoriesProperty); }
			set { SetValue(FactoriesProperty, value); }
		}

		private WpfCommand _commandDefine;
		private WpfCommand _commandEdit;
		private WpfCommand _commandClear;
		private Boolean _canEdit;

		static ConceptDynamicComponentEditor()
		{
			// Overriding the default style key makes WPF look up a style keyed to this class
			// rather than to Control, so its template comes from theme resources.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ConceptDynamicComponentEditor), new FrameworkPropertyMetadata(typeof(ConceptDynamicComponentEditor)));
		}

		public Boolean CanEdit
		{
			get
			{
				return this._canEdit;
			}
			set
			{
				// Because of this equality check, PropertyChanged is raised only when the value
				// really changes.
				if (this._canEdit != value)
				{
					this._canEdit = value;
					this.DoPropertyChanged(CanEditPropertyName);
				}
			}
		}

		public WpfCommand CommandDefine
		{
			get
			{
				// The command is created and its handler subscribed once, on the first get, so
				// later gets return the same instance.
				if (this._commandDefine == null)
				{
					this._commandDefine = new WpfCommand();
					this._commandDefine.Executed += (sender, e) => this.Modify();
				}
				return this._commandDefine;
			}
		}

		public WpfCommand CommandEdit
		{
			get
			{
				if (this._commandEdit == null)
				{
					this._commandEdit = new WpfCommand();
					this._commandEdit.Executed += (sender, e) => this.Edit();
					// Setting Cancel disables the command while no component is set or the
					// component reports itself invalid.
					this._commandEdit.CanExecuteChecking += (sender, e) => { e.Cancel = this.Component == null || !this.Component.IsValid(); };
				}
				return this._commandEdit;
			}
		}

		public WpfCommand CommandClear
		{
			get
			{
				if (this._commandClear == null)
				{
					this._commandClear = new WpfCommand();
					this._commandClear.Executed += (sender, e) => this.Clear();
					// Uses the same rule as CommandEdit: Clear is unavailable without a valid
					// component.
					this._commandClear.CanExecuteChecking += (sender, e) => { e.Cancel = this.Component == null || !this.Component.IsValid(); };
				}
				return this._commandClear;
			}
		}

		private void Edit()
		{
			this.CheckComponentIsValid();
			// An invalid component is skipped here without an error, even when the command runs.
			if (this.Component.IsValid())
				ConceptModelWpfUtils.EditProperties(this.Component.BaseComponent, false);
		}

		private ConceptFactories InternalFactories
		{
			get
			{
				// On first use the list is built from the component's ItemType and stored in the
				// Factories property, so later calls reuse it. A list supplied from outside is
				// used as it is.
				if (this.Factories == null)
				{
					Factories = new ConceptFactories();
					Component.RetrieveAllFactories(Factories, Component.ItemType);
				}
				return this.Factories;
			}
		}

		private void Modify()
		{
			this.CheckComponentIsValid();
			var fact = ConceptModelWpfUtils.ShowFactorySelectionView(this.InternalFactories, false, this.Component.Factory.Id);
			// A null result means nothing was chosen, and the component is left unchanged.
			if (fact != null)
			{
				var obj = fact.CreateObject();
				// With CanEdit, the new object replaces BaseComponent only if the property editor
				// returns true. Otherwise it is assigned straight away.
				if (this.CanEdit)
				{
					if (ConceptModelWpfUtils.EditProperties(obj, true))
						this.Component.BaseComponent = obj;
				}
				else
					this.Component.BaseComponent = obj;
			}
		}

		private void Clear()
		{
			this.CheckComponentIsValid();
			this.Component.Clear();
		}

		private void CheckComponentIsValid()
		{
			if (this.Component == null)
				throw new ConceptException("The dynamic component is not specified");
		}

		#region INotifyPropertyChanged Members

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		void DoPropertyChanged(String name)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
		}

		#endregion

		#region IDropTarget Members

		void IDropTarget.DragOver(DropInfo dropInfo)
		{
			var el = dropInfo.Data as ConceptElement;
			if (el != null)
			{
				if (this.Component.CanAccept(el.Factory))
				{
					// Only a ConceptElement whose factory the component accepts gets an effect.
					// Holding Control selects Copy, and anything else selects Move.
					dropInfo.Effects = Keyboard.Modifiers == ModifierKeys.Control ? DragDropEffects.Copy : DragDropEffects.Move;
				}
			}
		}

		void IDropTarget.DragLeave(DropInfo dropInfo)
		{
		}

		void IDropTarget.Drop(DropInfo dropInfo)
		{
			var el = dropInfo.Data as ConceptElement;
			// Copy adds a new item built from the dropped element's factory and name. Move removes
			// the element from its source when that is a ConceptContainer, then adds the same
			// instance here.
			if (dropInfo.DragInfo.Effects == DragDropEffects.Copy)
			{
				this.Component.AddNew(el.Factory, el.Name);
			}
			else
			{
				var bd = dropInfo.DragInfo.SourceCollection as ConceptContainer;
				if (bd != null)
					bd.Remove(el);
				this.Component.Add(el);
			}
		}

		#endregion

		#region IDragSource Members

		void IDragSource.StartDrag(DragInfo dragInfo)
		{
		}

		void IDragSource.Dropped(DropInfo dropInfo)
		{
		}

		#endregion
	}
}
