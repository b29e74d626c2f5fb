using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Galvira.FinTS.Online;

namespace FinTS.Tests.Admin
{
	/// <summary>
	/// Plays the user for modal windows: a Windows Forms timer looks at the open forms and runs the next
	/// queued step on the first form it fits (posted to the form, so a step may open a modal window itself).
	/// A docket window that has finished is read and hidden. After 30 s without progress every open form
	/// is cancelled and <see cref="Stuck"/> names the step that never came.
	/// </summary>
	internal sealed class FormDriver : IDisposable
	{
		/// <summary>
		/// A Windows Forms timer ticks on the UI thread's message loop, so it keeps running while a
		/// modal dialog pumps messages.
		/// </summary>
		private readonly Timer m_aTimer = new Timer();
		private readonly Queue<KeyValuePair<Func<Form, bool>, Action<Form>>> m_vSteps = new Queue<KeyValuePair<Func<Form, bool>, Action<Form>>>();
		/// <summary>
		/// Counts ticks since a step was last taken: 300 ticks of 100 ms give the 30 s limit.
		/// </summary>
		private int m_nIdleTicks;

		/// <summary>Lines of the docket windows hidden so far.</summary>
		public readonly List<string> Docket = new List<string>();

		/// <summary>Set when a step never found its form.</summary>
		public string Stuck;

		public FormDriver()
		{
			m_aTimer.Interval = 100;
			m_aTimer.Tick += _Tick;
			m_aTimer.Start();
		}

		/// <summary>Queues a step for the next open form of type T that fits.</summary>
		public FormDriver Then<T>(Func<T, bool> fFits, Action<T> aAct) where T : Form
		{
			m_vSteps.Enqueue(new KeyValuePair<Func<Form, bool>, Action<Form>>(
				f => f is T && f.Visible && (fFits == null || fFits((T)f)), f => aAct((T)f)));
			return this;
		}

		/// <summary>Queues a step for the next open form of type T.</summary>
		public FormDriver Then<T>(Action<T> aAct) where T : Form
		{
			return Then<T>(null, aAct);
		}

		/// <summary>Queues the answer to the next message box (the button that gives the result).</summary>
		public FormDriver Answer(DialogResult nResult)
		{
			m_vSteps.Enqueue(new KeyValuePair<Func<Form, bool>, Action<Form>>(
				f => f.GetType().Name == "MessageBoxForm" && f.Visible,
				f => Find<Button>(f, b => b.DialogResult == nResult || b.Text.Replace("&", "") == nResult.ToString()).PerformClick()));
			return this;
		}

		/// <summary>Queues the entry of a credential (PIN, TAN...) into the credential dialog.</summary>
		public FormDriver Credential(Func<string> fSecret, string sInput = null)
		{
			return Then<FinCredentialForm>(f =>
			{
				if (sInput != null)
					Find<TextBox>(f, t => t.Name == "Input").Text = sInput;
				// The secret is read only when the dialog is filled, so it may depend on what
				// happened before.
				Find<TextBox>(f, t => t.Name == "Secret").Text = fSecret();
				f.AcceptButton.PerformClick();
			});
		}

		/// <summary>Null when every step was taken, else what is left.</summary>
		public string Left
		{
			// A stuck run reports first. Otherwise any step left over means the job ended early.
			get { return Stuck ?? (m_vSteps.Count > 0 ? m_vSteps.Count + " steps left" : null); }
		}

		public void Dispose()
		{
			m_aTimer.Dispose();
		}

		/// <summary>The first control of type T below a control that fits.</summary>
		public static T Find<T>(Control aParent, Func<T, bool> fFits = null) where T : Control
		{
			// Depth-first in Controls order. A control of type T that fails fFits is still
			// searched below.
			foreach (Control aControl in aParent.Controls)
			{
				T aFound = aControl as T;
				if (aFound == null || (fFits != null && !fFits(aFound)))
					aFound = Find<T>(aControl, fFits);
				if (aFound != null)
					return aFound;
			}
			return null;
		}

		/// <summary>Clicks a link label as the mouse would.</summary>
		public static void Click(LinkLabel aLink)
		{
			// Raises LinkClicked for the first link through the protected handler. A label without
			// links throws here.
			typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(aLink, new object[] { new LinkLabelLinkClickedEventArgs(aLink.Links[0]) });
		}

		private void _Tick(object sender, EventArgs e)
		{
			// A copy, because hiding a docket or running a step can change Application.OpenForms
			// during the loop.
			List<Form> vForms = new List<Form>();
			foreach (Form aForm in Application.OpenForms)
				vForms.Add(aForm);

			foreach (Form aForm in vForms)
			{
				FinDocketForm aDocket = aForm as FinDocketForm;
				if (aDocket != null && aDocket.State == FinDocketState.Finished)
				{
					foreach (ListViewItem aItem in Find<ListView>(aDocket).Items)
						Docket.Add(aItem.Text);
					// Read before hiding, so the test can check the docket lines afterwards.
					aDocket.HideDocket();
				}
			}

			if (m_vSteps.Count > 0)
			{
				KeyValuePair<Func<Form, bool>, Action<Form>> aStep = m_vSteps.Peek();
				// Only the head of the queue is tried, starting from the end of the list.
				for (int i = vForms.Count - 1; i >= 0; i--)
				{
					if (aStep.Key(vForms[i]))
					{
						m_vSteps.Dequeue();
						m_nIdleTicks = 0;
						Form aForm = vForms[i];
						// Posted rather than called, so that a step opening a modal dialog does
						// not block this tick and the timer.
						aForm.BeginInvoke(new MethodInvoker(() => aStep.Value(aForm)));
						// At most one step per tick.
						return;
					}
				}
			}

			if (++m_nIdleTicks > 300 && vForms.Count > 0)
			{
				Stuck = m_vSteps.Count + " steps left; open: " + String.Join(", ", vForms.ConvertAll(f => f.GetType().Name + " '" + f.Text + "'"));
				m_vSteps.Clear();
				foreach (Form aForm in vForms)
					if (aForm is FinDocketForm)
						foreach (ListViewItem aItem in Find<ListView>(aForm).Items)
							Stuck += " | " + aItem.Text;
				foreach (Form aForm in vForms)
					if (aForm.Modal)
						aForm.DialogResult = DialogResult.Cancel;
			}
		}
	}
}
