/*
 * Sets Command to open a multi-select OpenFileDialog, prefilled from the current
 * MultiFileEditCollection. On OK, the command stores a new collection of the chosen paths in
 * EditValue.
 */
using System.IO;
using System.Windows.Forms;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.Helpers;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

public class NorrorelMultiFileEdit : NorrorelFileEdit
{
	public NorrorelMultiFileEdit()
	{
		Command = new RelayCommand(o =>
			{
				// A null or differently typed EditValue yields null here, which leaves the
				// dialog's file name and initial directory unset.
				var selectedFiles = EditValue as MultiFileEditCollection;
				var fileForBrowse = new OpenFileDialog
				{
					CheckFileExists = false,
					Title = ButtonToken.TokenTranslatedValue,
					FileName = selectedFiles?.ToOpenDialogFilesFormat(),
					InitialDirectory = Path.GetDirectoryName( selectedFiles?.FirstFileName ),
					Filter = Filter,
					Multiselect = true
				};

				// Cancel leaves EditValue untouched.
				if ( fileForBrowse.ShowDialog() == DialogResult.OK )
				{
					EditValue = new MultiFileEditCollection( fileForBrowse.FileNames );
				}
			}
		);
		ButtonImage = NorrorelImage.Browse;
	}
}
