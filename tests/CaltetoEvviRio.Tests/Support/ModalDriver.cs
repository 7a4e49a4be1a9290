using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace Calteto.EvviRio.Tests
{
	/// <summary>
	/// Answers the modal dialogs the program opens while a test runs: every 100 ms it hands each
	/// newly shown modal form to the test's answer, which fills it in and closes it; the answer runs
	/// from the form's message queue, so dialogs it opens in turn are answered too. Message boxes
	/// are recorded by their text and answered with the button the test gives (OK by default).
	/// </summary>
	public sealed class ModalDriver : IDisposable
	{
		public readonly List<string> Messages = new List<string>();
		public readonly List<Form> Dialogs = new List<Form>();

		private readonly Timer _Timer = new Timer();
		private readonly Action<Form> _Answer;
		private readonly Func<string, DialogResult> _MessageAnswer;
		private readonly List<Form> _Answered = new List<Form>();

		/// <param name="Answer">Given each modal form but message boxes; Cancel when none.</param>
		/// <param name="MessageAnswer">The button pressed on a message box with that text.</param>
		public ModalDriver(Action<Form> Answer = null, Func<string, DialogResult> MessageAnswer = null)
		{
			_Answer = Answer ?? (Form => Form.DialogResult = DialogResult.Cancel);
			_MessageAnswer = MessageAnswer ?? (Text => DialogResult.OK);
			_Timer.Interval = 100;
			_Timer.Tick += OnTick;
			_Timer.Start();
		}

		/// <summary>
		/// The answer, then Cancel when it left the dialog open, so that a step that fails (or
		/// throws) cannot leave the dialog waiting.
		/// </summary>
		public static Action<Form> ThenCancel(Action<Form> Answer)
		{
			return Dialog =>
			{
				try
				{
					Answer(Dialog);
				}
				finally
				{
					if (Dialog.DialogResult == DialogResult.None)
					{
						Dialog.DialogResult = DialogResult.Cancel;
					}
				}
			};
		}

		public static string MessageText(Form Box)
		{
			FieldInfo Text = Box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
			return Text == null ? null : (string)Text.GetValue(Box);
		}

		private void OnTick(object sender, EventArgs e)
		{
			Form[] Open = new Form[Application.OpenForms.Count];
			for (int i = 0; i < Open.Length; i++)
			{
				Open[i] = Application.OpenForms[i];
			}
			foreach (Form Dialog in Open)
			{
				if (!Dialog.Modal || !Dialog.Visible || _Answered.Contains(Dialog))
				{
					continue;
				}
				_Answered.Add(Dialog);
				string Text = MessageText(Dialog);
				if (Text != null)
				{
					Messages.Add(Text);
					Dialog.DialogResult = _MessageAnswer(Text);
				}
				else
				{
					Dialogs.Add(Dialog);
					Dialog.BeginInvoke((MethodInvoker)delegate { _Answer(Dialog); });
				}
			}
		}

		public void Dispose()
		{
			_Timer.Stop();
			_Timer.Dispose();
		}
	}
}
