/*
 * Modal export dialog that collects a target file path and a choice of result sections, then
 * passes them with the controller to ExportHelper.ExportToTxt. When given a controller, the owner
 * constructor copies three section titles from it into the checkbox labels. Export runs
 * ValidateInputs, completes the path, asks ConfirmRewrite about an existing file, and only then
 * exports. A failed check paints the path box red and shows tbWarningMessage, and
 * txFilePath_GotFocus restores the border saved in OnApplyTemplate.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;

namespace WSUSDiagAgent.Controls
{
	/// <summary>
	/// Interaction logic for ExportDialog.xaml
	/// </summary>
	public partial class ExportDialog : CustomDialogWindow
	{
		/// <summary>
		/// Stays null when the parameterless constructor is used or null is passed, but it is still
		/// forwarded to ExportToTxt.
		/// </summary>
		private WSUSDiagAgentLib.Controller _controller = null;
		private System.Windows.Forms.SaveFileDialog _saveDialog;

		public ExportDialog()
		{
			InitializeComponent();
		}

		public ExportDialog(Window owner, WSUSDiagAgentLib.Controller controller) : this()
		{
			this.Owner = owner;

			// Without a controller the checkbox labels keep their XAML text.
			if (controller != null)
			{
				_controller = controller;
				cbMachineText.Text = _controller.MachineStates.Title;
				cbConfigurationText.Text = _controller.ConfigurationStates.Title;
				cbConnectivityText.Text = _controller.ServerFilesStates.Title;
			}
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void btnBrowseSaveFile_Click(object sender, RoutedEventArgs e)
		{
            // Clears any earlier validation warning before a new path is picked.
            this.txFilePath_GotFocus(sender, e);

			_saveDialog = new System.Windows.Forms.SaveFileDialog();
			_saveDialog.Filter = "Text Files (*.txt)|*.txt|All Files (*.*)|*.*";
			_saveDialog.DefaultExt = "txt";
			// Overwrite is confirmed later by ConfirmRewrite, after the .txt and folder defaults
			// are applied, so the file dialog itself does not prompt.
			_saveDialog.OverwritePrompt = false;
			_saveDialog.ShowDialog();
			// The dialog result is not checked: a cancelled dialog leaves FileName empty, so the
			// text box keeps its previous value.
			if (!String.IsNullOrEmpty(_saveDialog.FileName))
			{
				txFilePath.Text = _saveDialog.FileName;
			}
		}

		/// <summary>
		/// Returns false with a visible warning on an empty path, an unparsable path or, in
		/// selected mode, no ticked step; otherwise colomns holds the ExportStepTypes flags to
		/// write.
		/// </summary>
		private bool ValidateInputs(out WSUSDiagAgentLib.ExportStepTypes colomns)
		{
			// Setup output columns
			colomns = 0;

            if(String.IsNullOrEmpty(txFilePath.Text.Trim()))
            {
                txFilePath.BorderBrush = System.Windows.Media.Brushes.Red;
                tbWarningMessage.Visibility = System.Windows.Visibility.Visible;
                tbWarningMessage.Text = String.Format("* {0}", "Please enter correct file name");
                return false;
            }

            bool isCorrectFileName = false;
            try
            {
                // FileInfo is built only so that its constructor throws on a malformed path; the
                // object is discarded and the file need not exist.
                FileInfo fileInfo = new System.IO.FileInfo(txFilePath.Text.Trim());
                isCorrectFileName = true;
            }
            catch
            {
            }

            if (!isCorrectFileName)
            {
                txFilePath.BorderBrush = System.Windows.Media.Brushes.Red;
                tbWarningMessage.Visibility = System.Windows.Visibility.Visible;
                tbWarningMessage.Text = String.Format("* {0}", "Please enter correct file name");
                return false;
            }

			// Check selection & set outputs: columns
			if (rbExportSelected.IsChecked == true)
			{
				if (cbMachine.IsChecked == true)
				{
					colomns |= WSUSDiagAgentLib.ExportStepTypes.MachineStatus;
				}
				if (cbConfiguration.IsChecked == true)
				{
					colomns |= WSUSDiagAgentLib.ExportStepTypes.ConfigurationStatus;
				}
				if (cbConnectivity.IsChecked == true)
				{
					colomns |= WSUSDiagAgentLib.ExportStepTypes.ConectivityStatus;
				}

				if (cbMachine.IsChecked == false && cbConfiguration.IsChecked == false && cbConnectivity.IsChecked == false)
				{
					tbWarnAsterisk.Visibility = System.Windows.Visibility.Visible;
                    tbWarningMessage.Visibility = System.Windows.Visibility.Visible;
                    tbWarningMessage.Text = String.Format("* {0}", "Please select at least one step");
					return false;
				}
			}
			else if (rbExportAll.IsChecked == true)
			{
				colomns = (WSUSDiagAgentLib.ExportStepTypes.MachineStatus | WSUSDiagAgentLib.ExportStepTypes.ConfigurationStatus | WSUSDiagAgentLib.ExportStepTypes.ConectivityStatus);
			}			

			return true;
		}

		private bool ConfirmRewrite(string filePath)
		{
			// Confirm rewriting
			if (File.Exists(filePath))
			{
				// Any answer but Yes, including closing the message box, cancels the export.
				if (MessageBox.Show(String.Format("{0} already exists.\nDo you want to replace it?", filePath), "Confirm Saving", 
                    MessageBoxButton.YesNo, MessageBoxImage.Warning)
					!= MessageBoxResult.Yes)
				{
					return false;
				}
			}
			return true;
		}

		private void btnExport_Click(object sender, RoutedEventArgs e)
		{
            string preffix = "Valtemex® Diagnostic Tool for the WSUS Agent";
			string specResult = String.Empty;

			WSUSDiagAgentLib.ExportStepTypes colomns;
			// First validate input
			if (ValidateInputs(out colomns))
			{
				string filePath = txFilePath.Text.Trim();
				// Example: "report" becomes "report.txt", has no directory part, and ends up as
				// report.txt in the user's Personal (Documents) folder.
				if (!System.IO.Path.HasExtension(filePath))
				{
					filePath += ".txt";
				}
				if (String.IsNullOrEmpty(System.IO.Path.GetDirectoryName(filePath)))
				{
					filePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), filePath);
				}
				// Then confirm possible overwrite
				if (ConfirmRewrite(filePath))
				{
					// specResult carries any message from the exporter, which is shown in the
					// warning area.
					if (WSUSDiagAgentLib.ExportHelper.ExportToTxt(filePath, preffix, _controller, colomns, out specResult))
					{
						this.Close();
					}
					if (!String.IsNullOrEmpty(specResult))
					{
						tbWarningMessage.Text = specResult;
						tbWarningMessage.Visibility = System.Windows.Visibility.Visible;
					}
				}
			}
		}

        Brush _oldBrush; 

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Captures the template's default border so txFilePath_GotFocus can undo the red error
            // border.
            _oldBrush = txFilePath.BorderBrush;
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);


            // Puts keyboard focus on the path box each time the window is activated.
            this.txFilePath.Focus();
        }

        private void txFilePath_GotFocus(object sender, RoutedEventArgs e)
        {
            // Hides both warning markers and restores the saved border; _oldBrush is still null if
            // OnApplyTemplate has not run yet.
            if(tbWarnAsterisk != null && tbWarningMessage != null && txFilePath != null)
            {
                tbWarnAsterisk.Visibility = System.Windows.Visibility.Hidden;
                tbWarningMessage.Visibility = System.Windows.Visibility.Hidden;
                txFilePath.BorderBrush = _oldBrush;
            }
        }

	}
}
