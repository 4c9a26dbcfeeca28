/*
 * Hosts a caller-supplied element inside a ButtonWrappedContentControl, which becomes this
 * control's own content, and shows it either without waiting (Show) or modally (ShowDialog).
 * ShowDialog blocks inside a nested dispatcher frame until the wrapper raises Closed. The Closed
 * handler stores the result and stops the waiting frame. It then re-raises Closed to this
 * control's subscribers and notifies the content if it implements INotifiableEditor. The last
 * stored result is what ShowDialog turns into its return value.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Concept.Utils.Wpf
{
	public class FlatModalContent : ContentControl
	{
		static FlatModalContent()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(FlatModalContent), new FrameworkPropertyMetadata(typeof(FlatModalContent)));
		}

		public FlatModalContent()
		{
			_buttonWrappedContentControl = new ButtonWrappedContentControl();
			_buttonWrappedContentControl.Closed += new EventHandler<ModalDialogEventArgs>(ButtonWrappedContentControl_Closed);
			this.Content = _buttonWrappedContentControl;
		}

		/// <summary>
		/// Frame currently blocking ShowDialog; it stays null until a dialog has been shown.
		/// </summary>
		DispatcherFrame _waitingDispatcherFrame;

		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title"
			, typeof(string), typeof(FlatModalContent));
		private bool _hideRequest = false;

		public void Show(FrameworkElement element, string title)
		{
			_buttonWrappedContentControl.Content = element;
			this.Title = title;
		}

		/// <summary>
		/// Returns true for OK or Close, false for Cancel, and null for any other result.
		/// </summary>
		public bool? ShowDialog(FrameworkElement element, string title)
		{
			bool? result = null;
			Show(element, title);
			try
			{
				// Blocks here, while still processing messages, until the Closed handler sets
				// Continue to false on the pushed frame.
				DoEvents();
			}
			catch (Exception)
			{
				_hideRequest = false;
			}
			_hideRequest = false;
			// Read after the frame unwinds, so it holds the value the Closed handler just stored.
			switch (_showDialogResult)
			{
				case ModalDialogResult.OK:
					result = true;
					break;
				case ModalDialogResult.Cancel:
					result = false;
					break;
				case ModalDialogResult.Close:
					result = true;
					break;
			}
			return result;
		}

		ModalDialogResult _showDialogResult;

		void DoEvents()
		{
			// Passing true lets the frame also exit when the dispatcher is asked to shut down.
			DispatcherFrame frame = new DispatcherFrame(true);
			// The frame is stored before it is pushed, so a close that arrives before the
			// Background callback runs still stops it.
			_waitingDispatcherFrame = frame;
			DispatcherOperation asyncopr = Dispatcher.CurrentDispatcher.BeginInvoke(
				DispatcherPriority.Background, new SendOrPostCallback(
						 delegate (object state)
						 {
							 _waitingDispatcherFrame = state as DispatcherFrame;
							 _waitingDispatcherFrame.Continue = true;
						 }), frame);
			System.Console.WriteLine("ConceptDoEvent");
			// Runs a nested message loop and does not return until the frame's Continue becomes
			// false.
			Dispatcher.PushFrame(frame);
		}

		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		#region ClosedEvent

		private EventHandler<ModalDialogEventArgs> _closedEvent;

		public event EventHandler<ModalDialogEventArgs> Closed
		{
			add
			{
				EventHandler<ModalDialogEventArgs> oldHandler;
				EventHandler<ModalDialogEventArgs> newHandler;
				do
				{
					oldHandler = _closedEvent;
					newHandler = (EventHandler<ModalDialogEventArgs>)Delegate.Combine(oldHandler, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _closedEvent, newHandler, oldHandler) != oldHandler);
			}
			remove
			{
				EventHandler<ModalDialogEventArgs> oldHandler;
				EventHandler<ModalDialogEventArgs> newHandler;
				do
				{
					oldHandler = _closedEvent;
					newHandler = (EventHandler<ModalDialogEventArgs>)Delegate.Remove(oldHandler, value);
				} while (System.Threading.Interlocked.CompareExchange(ref _closedEvent, newHandler, oldHandler) != oldHandler);
			}
		}

		private void ButtonWrappedContentControl_Closed(object sender, ModalDialogEventArgs e)
		{
			// Stored before the frame is stopped and Closed is raised, so both ShowDialog and
			// subscribers see the new result.
			this._showDialogResult = e.Result;
			this._hideRequest = true;
			// No frame is waiting after a plain Show.
			if (this._waitingDispatcherFrame != null)
				this._waitingDispatcherFrame.Continue = false;
			this.RaiseClosedEvent(e);
			TryNotify(EditorNotification.Closed);
		}

		private void RaiseClosedEvent(ModalDialogEventArgs e)
		{
			// The local copy keeps a concurrent unsubscribe from nulling the delegate between the
			// check and the call.
			EventHandler<ModalDialogEventArgs> handler = _closedEvent;
			if (handler != null) handler(this, e);
		}

		private bool TryNotify(EditorNotification notification)
		{
			// Starts as true; an INotifiableEditor content may change it through ref, and any
			// other content leaves it true.
			bool result = true;
			INotifiableEditor notifiableEditor = _buttonWrappedContentControl.Content as INotifiableEditor;
			if (notifiableEditor != null)
				notifiableEditor.Notification(notification, ref result);
			return result;
		}
		#endregion

		private ButtonWrappedContentControl _buttonWrappedContentControl;
	}
}
