/*
 * Wraps one data-file path for the creator's list, keeping the full path and its file-name part.
 * Its remove command raises RemoveRequested so the owning list can drop the item.
 */
using System;
using System.IO;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace ELBELIA.PluginManager.ViewModels
{
	public class PluginFileViewModel : ViewModelBase
	{
		#region Fields

		private readonly string _fileName;
		private readonly string _filepath;
		private RelayCommand _removeFileCommand;

		#endregion

		#region Constructors

		public PluginFileViewModel(string filepath)
		{
			_filepath = filepath;
			_fileName = Path.GetFileName(filepath);
		}

		#endregion

		#region Public Properties

		public string FilePath { get { return _filepath; } }
		
		/// <summary>
		/// The file name portion of the path
		/// </summary>
		public String FileName { get { return _fileName; } }
		
		#endregion

		#region Commands

		public ICommand RemoveFileCommand
		{
			get
			{
				return _removeFileCommand ?? (_removeFileCommand =
					new RelayCommand(RemoveFile));
			}
		}

		#endregion

		#region Events

		public event EventHandler RemoveRequested;

		#endregion

		#region Methods

		private void RemoveFile()
		{
			// Copies the delegate before the null check, so an unsubscribe between the check and
			// the call cannot cause a null invocation.
			EventHandler handler = RemoveRequested;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
		#endregion
	}
}
