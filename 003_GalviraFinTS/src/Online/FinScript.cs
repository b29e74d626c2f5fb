using System;
using System.Threading;
using System.Windows.Forms;

namespace Galvira.FinTS.Online
{
	/// <summary>
	/// Base class of the self-contained online scripts: runs <see cref="OnRunScript"/> with a
	/// <see cref="FinOnlineBanking"/> on a worker thread while a <see cref="FinDocketForm"/>
	/// shows the steps of the dialog.
	/// </summary>
	public abstract class FinScript
	{
		/// <summary>
		/// Runs the script's online job.
		/// </summary>
		/// <param name="aBanking"><see cref="FinOnlineBanking"/> object reporting to the docket.</param>
		/// <param name="aContact">The contact to work with.</param>
		protected abstract void OnRunScript(FinOnlineBanking aBanking, FinContact aContact);

		/// <summary>
		/// Opens the docket window, runs the script on a worker thread and returns when the
		/// user has closed the docket window.
		/// </summary>
		/// <param name="aParentForm">Owner of the docket window.</param>
		/// <param name="sCaption">Caption of the docket window.</param>
		/// <param name="aContact">The contact to work with.</param>
		public void StartScript(Form aParentForm, string sCaption, FinContact aContact)
		{
			if (aContact == null)
				throw new ArgumentNullException();

			using (FinDocketForm aDocket = new FinDocketForm(sCaption))
			{
				aDocket.InitDocket(sCaption);
				aDocket.Owner = aParentForm;
				aDocket.StartPosition = FormStartPosition.CenterParent;
				aDocket.ShowDocket();
				if (aParentForm != null)
				{
					aParentForm.Enabled = false;
					_ReleaseCapture(aParentForm);
				}
				try
				{
					FinOnlineBanking aBanking = new FinOnlineBanking(aDocket);
					Thread aThread = new Thread(delegate()
					{
						try
						{
							OnRunScript(aBanking, aContact);
						}
						catch (Exception x)
						{
							aDocket.TraceAppendLine(x.ToString());
							aDocket.Append(FinDocketIcon.Fatal, x.Message);
						}
					});
					aThread.SetApartmentState(ApartmentState.STA);
					aThread.Start();
					while (!aThread.Join(20))
						Application.DoEvents();

					aDocket.Finish();
					while (aDocket.Visible)
					{
						Application.DoEvents();
						Thread.Sleep(20);
					}
				}
				finally
				{
					if (aParentForm != null)
						aParentForm.Enabled = true;
				}
			}
		}

		/// <summary>
		/// Releases the mouse capture that the control which started the script may still hold
		/// (Mono raises Click before it releases the capture), so that the clicks of the user go
		/// to the docket window and not again to that control.
		/// </summary>
		/// <param name="aControl">Control whose capture, and its children's, is released.</param>
		private static void _ReleaseCapture(Control aControl)
		{
			aControl.Capture = false;
			foreach (Control aChild in aControl.Controls)
				_ReleaseCapture(aChild);
		}
	}
}
