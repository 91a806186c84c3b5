using System;
using System.Diagnostics;
using System.Threading;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DalteNex.Util;

namespace DalteNex.GuiUtil
{
	/// <summary>
	/// Dialog box showing the progress of a long operation.
	/// </summary>
	public class ProgressDialog: Form, DalteNex.Util.IProgressProvider
	{
		/// <summary>
		/// Both the delay before a threaded dialog is shown and the shortest gap between repaints
		/// when AutoFlush is off.
		/// </summary>
		const int msShowDelay = 250; // milliseconds before showing the dialog box

        DateTime startTime = DateTime.UtcNow; // time at which ProgressThread.ThreadMain was called
        DateTime lastUpdateTime = DateTime.UtcNow; // time at which the dialog box was last updated

		private System.Windows.Forms.Label title;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Panel mainPanel;
		private System.Windows.Forms.Label activity;
		private System.Windows.Forms.Label timeEstimate;
		private System.Windows.Forms.Panel panelFooter;
		private System.Windows.Forms.Button buttonCancel;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Private: instances come only from CreateProgressDialog or ProgressThread, which set up
		/// owner, position and show mode.
		/// </summary>
		private ProgressDialog()
		{
            // Make sure FPU exceptions are disabled.
            FormUtil.FixFPU.Reset();

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            // Replaces the designer title set in InitializeComponent, so this must run after it.
            this.Text = String.Format("[{0}] Progress", Product.Current.Name);
            FormUtil.SetFormIcon(this, "Logo.ico");

			// Write to log file
			Log.Write("progress", "create");
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				Log.Write("progress", "dispose");
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainPanel = new System.Windows.Forms.Panel();
			this.timeEstimate = new System.Windows.Forms.Label();
			this.activity = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.title = new System.Windows.Forms.Label();
			this.panelFooter = new System.Windows.Forms.Panel();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.mainPanel.SuspendLayout();
			this.panelFooter.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainPanel
			// 
			this.mainPanel.BackColor = System.Drawing.SystemColors.Control;
			this.mainPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.mainPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.timeEstimate,
																					this.activity,
																					this.progressBar,
																					this.title,
																					this.panelFooter});
			this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mainPanel.DockPadding.All = 10;
			this.mainPanel.Name = "mainPanel";
			this.mainPanel.Size = new System.Drawing.Size(512, 136);
			this.mainPanel.TabIndex = 0;
			// 
			// timeEstimate
			// 
			this.timeEstimate.Dock = System.Windows.Forms.DockStyle.Top;
			this.timeEstimate.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.timeEstimate.Location = new System.Drawing.Point(10, 72);
			this.timeEstimate.Name = "timeEstimate";
			this.timeEstimate.Size = new System.Drawing.Size(488, 22);
			this.timeEstimate.TabIndex = 4;
			this.timeEstimate.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.timeEstimate.UseMnemonic = false;
			// 
			// activity
			// 
			this.activity.Dock = System.Windows.Forms.DockStyle.Top;
			this.activity.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.activity.Location = new System.Drawing.Point(10, 32);
			this.activity.Name = "activity";
			this.activity.Size = new System.Drawing.Size(488, 40);
			this.activity.TabIndex = 3;
			this.activity.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.activity.UseMnemonic = false;
			// 
			// progressBar
			// 
			this.progressBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.progressBar.Location = new System.Drawing.Point(10, 98);
			this.progressBar.Maximum = 1;
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(488, 24);
			this.progressBar.Step = 0;
			this.progressBar.TabIndex = 2;
			// 
			// title
			// 
			this.title.Dock = System.Windows.Forms.DockStyle.Top;
			this.title.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.title.Location = new System.Drawing.Point(10, 10);
			this.title.Name = "title";
			this.title.Size = new System.Drawing.Size(488, 22);
			this.title.TabIndex = 1;
			this.title.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.title.UseMnemonic = false;
			// 
			// panelFooter
			// 
			this.panelFooter.Controls.AddRange(new System.Windows.Forms.Control[] {
																					  this.buttonCancel});
			this.panelFooter.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelFooter.Location = new System.Drawing.Point(10, 122);
			this.panelFooter.Name = "panelFooter";
			this.panelFooter.Size = new System.Drawing.Size(488, 0);
			this.panelFooter.TabIndex = 5;
			// 
			// buttonCancel
			// 
			this.buttonCancel.Enabled = false;
			this.buttonCancel.Location = new System.Drawing.Point(192, 8);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(104, 23);
			this.buttonCancel.TabIndex = 0;
			this.buttonCancel.Text = "&Cancel";
			this.buttonCancel.Visible = false;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// ProgressDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(7, 17);
			this.ClientSize = new System.Drawing.Size(512, 136);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.mainPanel});
			this.Font = new System.Drawing.Font("Verdana", 10F);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "ProgressDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "[Code Historian] Progress Dialog";
			this.mainPanel.ResumeLayout(false);
			this.panelFooter.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

        #region ProgressThread class

        /// <summary>
        /// Control display of a dialog box with a progress bar and cancel button.
        /// 
        /// All functions are designed to be called from the same thread.
        /// </summary>
        internal class ProgressThread: DalteNex.Util.IProgressProvider
        {
            /// <summary>
            /// Passed to ShowDialog on the progress thread; may be null.
            /// </summary>
            Form owner; // window containing the progress dialog, if any

            /// <summary>
            /// Set only under the lock in ThreadMain; callers other than Finished dereference it
            /// without a null check, so they rely on the constructor having waited for ready.
            /// </summary>
            ProgressDialog dialog; // active dialog instance, or null if the operation is complete

            private Thread thread; // thread created to open the dialog
            private bool ready = false; // Set to true after instance variables are properly initialized.
            private bool finished = false; // Set to true when the task is over.

            /// <summary>
            /// Blocks until the worker thread has created the dialog or failed, so the
            /// IProgressProvider members can be used as soon as this returns.
            /// </summary>
            public ProgressThread(Form parent)
            {
                owner = parent;

                thread = new Thread(new ThreadStart(ThreadMain));
                thread.Name = "Progress";

                thread.Start();

                // We want to return from the constructor after initializing.
                while (!ready)
                    Thread.Sleep(1);
            }

            /// <summary>
            /// Initialize progress dialog.
            /// </summary>
            private void ThreadMain()
            {
                // Any exception is swallowed; the finally block still releases the waiting
                // constructor.
                try
                {
                    lock (this)
                    {
                        // Finished may already have been called by the time this thread takes the
                        // lock, in which case no dialog is created and dialog stays null.
                        if (finished)
                            return; // already finished before we got here, so don't do anything

                        // Create dialog box.
                        dialog = new ProgressDialog();

                        // Allow the calling thread to continue running.
                        ready = true;
                    }

                    // Give the operation some time to give us some feedback.
                    Thread.Sleep(ProgressDialog.msShowDelay);

                    // Re-checked after the delay so operations shorter than msShowDelay never show
                    // a window at all.
                    lock (this)
                    {
                        if (finished)
                            return; // done, so don't display a dialog at all!

                        // Update the display as well.
                        dialog.DisplayNeedsUpdating += new EventHandler(UpdateDialogDisplay);
                    }

                    // Runs a modal loop on this thread; it returns once Finished closes the
                    // dialog.
                    dialog.ShowDialog(owner);
                }
                catch
                {
                }
                finally
                {
                    // To avoid hanging the parent thread, make sure it's enabled no matter WHAT happens.
                    ready = true;
                    finished = true;
                }
            }

            /// <summary>
            /// Handler for DisplayNeedsUpdating, run with whatever thread raises that event.
            /// </summary>
            private void UpdateDialogDisplay(object sender, EventArgs eargs)
            {
                dialog.UpdateDisplay();
            }

            #region IProgressProvider implementation

            public string Action
            {
                get
                {
                    lock (this)
                    {
                        return dialog.Action;
                    }
                }
                set
                {
                    lock (this)
                    {
                        dialog.Action = value;
                    }
                }
            }

            public string Activity
            {
                get
                {
                    lock (this)
                    {
                        return dialog.Activity;
                    }
                }
                set
                {
                    lock (this)
                    {
                        dialog.Activity = value;
                    }
                }
            }

            public bool Cancelable
            {
                set
                {
                    lock (this)
                    {
                        dialog.Cancelable = value;
                    }
                }
            }

            public bool Cancelled
            {
                get
                {
                    lock (this)
                    {
                        return dialog.Cancelled;
                    }
                }
            }

            public void Flush()
            {
                lock (this)
                {
                    dialog.Flush();
                }
            }

            public bool AutoFlush
            {
                get
                {
                    lock (this)
                    {
                        return dialog.AutoFlush;
                    }
                }
                set
                {
                    lock (this)
                    {
                        dialog.AutoFlush = value;
                    }
                }
            }

            public void MakeVisible()
            {
                lock (this)
                {
                    dialog.MakeVisible();
                }
            }

            public void IncreaseNumberOfSteps(int n)
            {
                lock (this)
                {
                    dialog.IncreaseNumberOfSteps(n);
                }
            }

            public void SetNumberOfSteps(int n)
            {
                lock (this)
                {
                    dialog.SetNumberOfSteps(n);
                }
            }

            public void CompleteSteps(int n)
            {
                lock (this)
                {
                    dialog.CompleteSteps(n);
                }
            }

            public void StartEstimationTimer()
            {
                lock (this)
                {
                    dialog.StartEstimationTimer();
                }
            }

            public void StopEstimationTimer()
            {
                lock (this)
                {
                    dialog.StopEstimationTimer();
                }
            }

            /// <summary>
            /// Sets the flag under the lock so ThreadMain sees it at either check; dialog is null
            /// when ThreadMain returned before creating it.
            /// </summary>
            public void Finished()
            {
                lock (this)
                {
                    finished = true;
                    if (dialog != null)
                    {
                        dialog.Finished();
                    }
                }
            }

            #endregion

        }
        #endregion

        #region IProgressProvider implementation

        public event EventHandler DisplayNeedsUpdating;

        /// <summary>
        /// Labels are always updated, but a repaint happens only with AutoFlush on, within the
        /// first msShowDelay ms after startTime, or once msShowDelay ms have passed since the last
        /// repaint; e.g. with AutoFlush off, updates at 300 and 400 ms after a repaint at 200 ms
        /// repaint only at 450 ms or later.
        /// </summary>
        private void RefreshDisplay()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(RefreshDisplay));
                return;
            }

            UpdateDisplay();

            DateTime nowTime = DateTime.UtcNow;

            // Update the actual display during the initial delay or when it's time for another periodic check.
            if (autoFlush
                || nowTime.Subtract(startTime).TotalMilliseconds < msShowDelay
                || nowTime.Subtract(lastUpdateTime).TotalMilliseconds >= msShowDelay)
            {
                this.Refresh();
                lastUpdateTime = nowTime;
            }
        }

        private void UpdateDisplay()
        {
            title.Text = actionMessage;
            // While a cancel is pending the activity text is replaced so the user sees the click
            // was taken.
            activity.Text = cancelled ? "Cancelling..." : activityMessage;

            // Maximum is set before Value so the new current never exceeds the old maximum when
            // both grow.
            progressBar.Maximum = maximum;
            progressBar.Value = current;

            buttonCancel.Enabled = cancelable;

            if (estimateTime)
            {
                // Counts only steps since StartEstimationTimer; e.g. origin 20, maximum 100, value
                // 60 estimates from 40 of 80 steps done since timeEstimateStart.
                timeEstimate.Text = Transform.EstimateRemainingTimeString(progressBar.Maximum - timeEstimateOrigin, progressBar.Value - timeEstimateOrigin,
                    timeEstimateStart);
            }
            else
            {
                timeEstimate.Text = "";
            }
        }

        public void MakeVisible()
        {
        }

        public bool AutoFlush
        {
            get { return autoFlush; }
            // Turning AutoFlush on repaints at once so pending changes are not held back.
            set
            {
                autoFlush = value;
                if (autoFlush)
                    Flush();
            }
        }

        public void Flush()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(Flush));
                return;
            }

            RefreshDisplay();

            // Update processes pending paint messages right away after the Refresh decision.
            this.Update();
        }

        #region display properties

        string actionMessage = ""; // text shown in the title line
        string activityMessage = ""; // text shown below the title

        public string Action
        {
            get { return actionMessage; }
            set
            {
                lock (this)
                {
                    actionMessage = value;
                    RefreshDisplay();
                }
            }
        }

        public string Activity
        {
            get
            {
                lock (this)
                {
                    return activityMessage;
                }
            }
            set
            {
                lock (this)
                {
                    activityMessage = value;
                    RefreshDisplay();
                }
            }
        }

        /// <summary>
        /// With false, repaints are throttled to one per msShowDelay after the initial delay.
        /// </summary>
        bool autoFlush = true; // Set to false to force the display to only update after a delay has elapsed.

        #endregion

        #region time estimation

        DateTime timeEstimateStart; // time at which the estimation timer was started
        int timeEstimateOrigin; // number of completed steps when the estimation timer was started
        bool estimateTime; // Set to true while the remaining time is being estimated.

        public void StartEstimationTimer()
        {
            timeEstimateStart = DateTime.UtcNow;
            // The current step count becomes the base, so steps done earlier do not skew the rate.
            timeEstimateOrigin = current;
            estimateTime = true;
        }

        public void StopEstimationTimer()
        {
            estimateTime = false;
        }

        #endregion

        #region progress bar

        int maximum; // total number of steps
        int current; // number of completed steps

        public void IncreaseNumberOfSteps(int n)
        {
            lock (this)
            {
                maximum += n;
                RefreshDisplay();
            }
        }

        public void SetNumberOfSteps(int n)
        {
            lock (this)
            {
                // Resets progress to zero; use IncreaseNumberOfSteps to extend the total without
                // losing completed steps.
                maximum = n;
                current = 0;
                RefreshDisplay();
            }
        }

        /// <summary>
        /// Throws once the user has cancelled, so the operation stops at its next step report.
        /// </summary>
        public void CompleteSteps(int n)
        {
            lock (this)
            {
                if (cancelled)
                    throw new ApplicationException("Operation cancelled by the user.");

                // Clamped to 0..maximum, so negative n can step back but overshooting or going
                // below zero cannot reach the progress bar.
                current = Math.Max(Math.Min(current + n, maximum), 0);

                RefreshDisplay();
            }
        }

        #endregion

        public void Finished()
        {
            Log.Write("progress", "finished");
            // Closing ends the ShowDialog loop when the dialog runs on ProgressThread.
            if (this.InvokeRequired)
                this.BeginInvoke(new MethodInvoker(Close));
            else
                this.Close();
        }

        #region Cancel button

        bool cancelable = true; // Set to false if the operation can't be cancelled.

        public bool Cancelable
        {
            set
            {
                lock (this)
                {
                    cancelable = value;
                    RefreshDisplay();
                }
            }
        }

        bool cancelled = false; // Set to true if the operation has been cancelled.

        public bool Cancelled
        {
            get
            {
                lock (this)
                {
                    return cancelled;
                }
            }
        }

        /// <summary>
        /// Only sets the flag; the operation stops on its next CompleteSteps call.
        /// </summary>
        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            lock (this)
            {
                cancelled = true;

                RefreshDisplay();
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Shows the dialog modelessly on the calling thread, so it repaints only when that thread
        /// calls Flush or update members.
        /// </summary>
        public static DalteNex.Util.IProgressProvider CreateProgressDialog(Form owner)
        {
            ProgressDialog dialog = new ProgressDialog();

            // Only center it above the owner if the owner is still considered visible.
            if (owner != null && owner.IsHandleCreated && owner.Visible)
            {
                dialog.Owner = owner;
                // Centered over the owner by hand because CenterScreen would ignore it.
                dialog.Location = new Point(owner.Left + (owner.Width - dialog.Size.Width) / 2, owner.Top + (owner.Height - dialog.Size.Height) / 2);
                dialog.StartPosition = FormStartPosition.Manual;
            }

            // Restarts the initial window in which every change repaints.
            dialog.startTime = DateTime.UtcNow;

            // Force the window to appear in front, since otherwise people quickly working with the mouse
            // may never see it.
            dialog.TopMost = true;

            // Display it.
            dialog.Show();

            // Later max activities shouldn't necessarily be forced on top like this.
            dialog.TopMost = false;

            // TopMost was on only during Show, so later windows can cover the dialog.
            return dialog;
        }
    }
}
