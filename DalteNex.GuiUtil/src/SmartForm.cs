using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace DalteNex.GuiUtil
{
	/// <summary>
	/// A subclass of Form with typical customizations pre-built.
	/// </summary>
	[DesignTimeVisible(true)]
	public class SmartForm : System.Windows.Forms.Form
	{
		public SmartForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Write options to file.
		/// </summary>
		public void SaveOptions()
		{
			Options.Save();
		}

		System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolTip toolTip;

		/// <summary>
		/// Fetched once per form; it may be null, and every use below checks for that.
		/// </summary>
		private SmartFormOptions _options=(SmartFormOptions)Options.GetOptionSet(typeof(SmartFormOptions));

		/// <summary>
		/// Key under which this form's settings are saved.
		/// </summary>
		[Browsable(false)]
		private string FormClass
		{
			// All instances of a class share one saved entry, keyed by the type name without its
			// namespace.
			get { return this.GetType().Name; }
		}

		void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			// 
			// SmartForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 272);
			this.KeyPreview = true;
			this.Name = "SmartForm";
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing&&components!=null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private bool useDefaultPosition=false;

		public bool UseDefaultPosition
		{
			get { return useDefaultPosition; }
			set { useDefaultPosition = value; }
		}

		private bool _startsHidden=false;

		/// <summary>
		/// If true, the window is kept off-screen while it is created.
		/// </summary>
		public bool StartsHidden
		{
			get { return _startsHidden; }
			set { _startsHidden = value; }
		}

		/// <summary>
		/// If true, the form's border can be sized by the user
		/// </summary>
		[Browsable(false)]
		public bool IsResizable
		{
			get
			{
				return FormBorderStyle==FormBorderStyle.Sizable ||
					FormBorderStyle==FormBorderStyle.SizableToolWindow;
			}
		}

		private bool _isLoaded=false;

		/// <summary>
		/// Has the 'OnLoad' method finished without error?
		/// </summary>
		[Browsable(false)]
		public bool IsLoaded
		{
			get { return _isLoaded; }
		}

		private string _manualSection=string.Empty;

		/// <summary>
		/// Name of the manual page
		/// </summary>
		[Category("Accessibility"),Description("Name of the manual page to load if the user requests help")]
		public string ManualSection
		{
			get { return _manualSection; }
			set { _manualSection = value; }
		}

		private bool _autoToolTips=true;

		/// <summary>
		/// Show AccessibilityDescription as a tool-tip in the window
		/// </summary>
		[Category("Accessibility"),Description("Show AccessibilityDescription as a tool-tip in the window")]
		public bool AutoToolTips
		{
			get { return _autoToolTips; }
			set { _autoToolTips = value; }
		}

		/// <summary>
		/// Displays the help at the page indicated by the 'ManualSection' member.
		/// </summary>
		public void ShowHelp()
		{
			FormUtil.InvokeHelp(ManualSection);
		}

		/// <summary>
		/// Raises the window number and moves it
		/// </summary>
		public void Cascade(Control form)
		{
			//offset by a number of caption bars
			int onepixel=GuiInfo.GetNextTileOffset()*SystemInformation.CaptionHeight;

			//now, get the location and size of the reference form, or the screen if there is none
			Rectangle refPosition;
			if (form!=null && form.IsHandleCreated)
				refPosition=new Rectangle(form.Location,form.Size);
			else
				refPosition=Screen.GetWorkingArea(Location);

			//center on the reference and shift by the tile offset
			Point newPos=new Point(refPosition.Left+(refPosition.Width-this.Width)/2+onepixel,refPosition.Top+(refPosition.Height-this.Height)/2+onepixel);

			//check if the item is positioned off-screen
			Rectangle screenSize=Screen.GetWorkingArea(newPos);
			// Shrinking the area by one caption height on each side keeps the top-left corner at
			// least that far inside the working area.
			screenSize.Inflate(-SystemInformation.CaptionHeight,-SystemInformation.CaptionHeight);

			if (newPos.X<screenSize.Left)
				newPos.X+=screenSize.Left-newPos.X;
			if (newPos.Y<screenSize.Top)
				newPos.Y+=screenSize.Top-newPos.Y;
			if (newPos.X>screenSize.Right)
				newPos.X+=screenSize.Right-newPos.X;
			if (newPos.Y>screenSize.Bottom)
				newPos.Y+=screenSize.Bottom-newPos.Y;

			StartPosition=FormStartPosition.Manual;
			Location=newPos;
		}

		/// <summary>
		/// Scans Options and shows the Form at a good position, preferring Options.
		/// </summary>
		void SmartPosition(FormStartPosition startPosition)
		{
			Rectangle currentPosition=new Rectangle(Location,Size);

			//Use previously saved size if available
			Rectangle targetPosition=Rectangle.Empty;
			if (_options!=null)
			{
				targetPosition.Width=Util.Parse.ToInteger(_options.SavedWidths[FormClass],0);
				targetPosition.Height=Util.Parse.ToInteger(_options.SavedHeights[FormClass],0);
				targetPosition.X=Util.Parse.ToInteger(_options.SavedPositionsX[FormClass],int.MinValue);
				targetPosition.Y=Util.Parse.ToInteger(_options.SavedPositionsY[FormClass],int.MinValue);
				//if this form can be sized by the user, remember its past preference
				if (IsResizable)
				{
					//familiar reserved value Height/Width<64, used to denote first run
					if (targetPosition.Height>64 && targetPosition.Width>64)
					{
						currentPosition.Width=targetPosition.Width;
						currentPosition.Height=targetPosition.Height;
						// Autoscaling is switched off so it does not change the restored size.
						AutoScaleMode=AutoScaleMode.None;
					}
					else if (currentPosition.Width>64 && currentPosition.Height>64) //No past sizes; save new ones
					{
						_options.SavedWidths[FormClass]=currentPosition.Width.ToString();
						_options.SavedHeights[FormClass]=currentPosition.Height.ToString();
					}
				}
			}

			// CenterParent requested
			Rectangle refPosition;
			if (startPosition==FormStartPosition.CenterParent)
			{
				//first, try the Owner
				if (Owner!=null && Owner.IsHandleCreated && Owner.WindowState==FormWindowState.Normal)
					refPosition=new Rectangle(Owner.Location,Owner.Size);
					//try this-> for MDI children, Owner is null but this->Parent is the reference window
				else if (this.Parent!=null && this.Parent is Form && this.Parent.IsHandleCreated && ((Form)this.Parent).WindowState==FormWindowState.Normal)
					refPosition=new Rectangle(this.Parent.Location,this.Parent.Size);
				else //use the working area of the screen holding the form
					refPosition=Screen.GetWorkingArea(currentPosition.Location);

				//Now, calculate the position at the distance left between the parent and us
				currentPosition.X=refPosition.Left+(refPosition.Width-currentPosition.Width)/2;
				currentPosition.Y=refPosition.Top+(refPosition.Height-currentPosition.Height)/2;
				//in the next `if` structure, we continue with Manual POSITION
				startPosition=FormStartPosition.Manual;
			}
			else if (startPosition!=FormStartPosition.Manual && _options!=null && targetPosition.X!=int.MinValue && targetPosition.Y!=int.MinValue)
			{
				currentPosition.X=targetPosition.X;
				currentPosition.Y=targetPosition.Y;

				startPosition=FormStartPosition.Manual;
			}

			if (_options!=null)
			{
				// Any stored value above 0 means true; a missing entry gives false.
				bool wasMaximized=Util.Parse.ToInteger(_options.SavedMaximized[FormClass],0)>0;
				WindowState=(wasMaximized ? FormWindowState.Maximized : FormWindowState.Normal);

				bool wasTopmost=Util.Parse.ToInteger(_options.SavedTopmost[FormClass],0)>0;
				TopMost=wasTopmost;
			}

			if (startPosition==FormStartPosition.Manual)
			{
				StartPosition=FormStartPosition.Manual;
				FormUtil.PositionOnDesktop(this,currentPosition,!StartsHidden);
			}
			else
			{
				// With no saved position the requested placement is left to WinForms, but a
				// saved size still applies.
				Size=currentPosition.Size;
			}
		}

		/// <summary>
		/// Starts the window invisible, then shows it with proper position.
		/// </summary>
		public void StartHidden()
		{
			// Show runs handle creation and OnLoad while StartsHidden is true, so the first
			// SmartPosition passes false to PositionOnDesktop and the form is parked off-screen.
			StartPosition=FormStartPosition.Manual;
			StartsHidden=true;
			//cause onLoad to run
			Show();
			//make invisible
			Hide();
			// StartsHidden is reset before SmartPosition so that this call passes true to
			// PositionOnDesktop.
			StartsHidden=false;

			// With no saved position SmartPosition leaves the placement to CenterScreen, which
			// WinForms applies only while the handle is created, so the form is centred here first.
			CenterToScreen();
			SmartPosition(FormStartPosition.CenterScreen);
		}

		private bool _closeOnEscape=false;
		
		/// <summary>
		/// If true, escape key shuts window
		/// </summary>
		[Category("Behavior"),Description("If true, pressing the `escape` key will close the window")]
		public bool CloseOnEscape
		{
			get { return _closeOnEscape; }
			set { _closeOnEscape = value; }
		}

		protected override void OnLoad(EventArgs e)
		{
			// This runs before base.OnLoad, so tooltips and default buttons are set before Load
			// handlers run.
			ScanControlsRecursively(this);

			if (AutoToolTips==false)
			{
				toolTip.Active=false;
			}

			base.OnLoad (e);

			_isLoaded=true;
		}


		/// <summary>
		/// Occurs when the form's handle is created.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			try
			{
				// no options in visual studio designer
				if (this.DesignMode==true)
					return;

				SmartPosition(StartPosition);

				if (StartsHidden)
				{
					// The window is moved up and left by its own size, so a 300x200 form lands at
					// (-300,-200) and lies wholly outside the visible desktop until it is
					// positioned again.
					DesktopLocation=new Point(
						-Size.Width,
						-Size.Height);
				}
			}
			finally
			{
				//always call base implementation
				base.OnHandleCreated (e);
			}
		}

		/// <summary>
		/// Occurs when the form is moved to a new location
		/// </summary>
		protected override void OnMove(EventArgs e)
		{
			base.OnMove (e);

			// Moves during creation and SmartPosition happen before OnLoad finishes, so they are
			// never written back over the saved values.
			if (this.DesignMode==true || _options==null || !IsLoaded)
				return;

			// When maximized, only the flag is stored, so the last normal position survives for
			// the next session.
			if (WindowState==FormWindowState.Maximized)
			{
				_options.SavedMaximized[FormClass]="1";
			}
			else if (WindowState==FormWindowState.Normal)
			{
				_options.SavedPositionsX[FormClass]=Location.X.ToString();
				_options.SavedPositionsY[FormClass]=Location.Y.ToString();
				_options.SavedMaximized[FormClass]="0";
			}

		}

		/// <summary>
		/// Occurs when the form is resized.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);

			if (this.DesignMode==true || _options==null || !IsLoaded)
				return;

			if (IsResizable)
			{
				if (WindowState==FormWindowState.Maximized)
				{
					_options.SavedMaximized[FormClass]="1";
				}
				else if (WindowState==FormWindowState.Normal)
				{
					_options.SavedWidths[FormClass]=Width.ToString();
					_options.SavedHeights[FormClass]=Height.ToString();
					_options.SavedMaximized[FormClass]="0";
				}
			}
		}

		/// <summary>
		/// Occurs before the form is closed.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e); //base must be called to set 'DialogResult'

			// do not save topmost if the close is cancelled (due to the window's prompt to save changes before closing)
			if (e.Cancel)
				return;

			if (this.DesignMode==true || _options==null || !IsLoaded)
				return;

			// TopMost is saved only here, and Options.Save writes all pending position and size
			// changes as well.
			_options.SavedTopmost[FormClass]=(TopMost?"1":"0");
			Options.Save();
		}

		/// <summary>
		/// Occurs when a key is pressed while the control has focus.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
//close on escape
				case Keys.Escape:
					if (CloseOnEscape)
					{
						// Returning here skips base.OnKeyDown for a handled key.
						e.Handled=true;
						Close();
						return;
					}
					break;

//F1 display help
				case Keys.F1:
					// An empty ManualSection leaves F1 to the base handler.
					if (ManualSection.Length>0)
					{
						e.Handled=true;
						ShowHelp();
						return;
					}
					break;

//Help key
				case Keys.Help:
					if (ManualSection.Length>0)
					{
						e.Handled=true;
						ShowHelp();
						return;
					}
					break;
			}

			base.OnKeyDown (e);
		}

		#region Implementation
		void ScanControlsRecursively(Control parent)
		{
//tooltips
			foreach (Control control in parent.Controls)
			{
				if (control.AccessibleDescription!=null && control.AccessibleDescription.Length>0)
				{
					toolTip.SetToolTip(control,control.AccessibleDescription);
				}

				// The scan is depth-first, so the last matching button found wins.
				if (control is SmartButtonOk)
					AcceptButton=(SmartButtonOk)control;
				else if (control is SmartButtonCancel)
					CancelButton=(SmartButtonCancel)control;

				ScanControlsRecursively(control);
			}
		}
		#endregion
	}

}
