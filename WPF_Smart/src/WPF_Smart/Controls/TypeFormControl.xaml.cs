/*
 * Edits one asset type in a control whose bindings resolve against the shared Model.Instance,
 * driven by the SelectedAssetType and IsReadOnly dependency properties. Each change to either
 * property raises PropertyChanged for the computed IsAssetTypeSelected and ProfileFileReference,
 * and a selection change also moves the symbol combo to the matching icon. Picking a symbol in the
 * combo writes its tag back onto the asset type. Uploading a photo adds a document marked
 * "profile_foto,default" and demotes the previous one, while opening the photo is allowed only in
 * read-only mode.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ElneRel.SmartDispo.DBLogic;
using WWS.Common;
using ElneRel.SmartDispo.BusinessObjects;
using Microsoft.Win32;

namespace WPF_Smart.Controls
{
	/// <summary>
	///     Interaction logic for TypeFormControl.xaml
	/// </summary>
	public partial class TypeFormControl : UserControl, INotifyPropertyChanged
	{
		public static readonly DependencyProperty SelectedAssetTypeProperty =
			DependencyProperty.Register("SelectedAssetType", typeof(AssetType), typeof(TypeFormControl),
										new PropertyMetadata(null));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(TypeFormControl),
                                        new PropertyMetadata(false));

        public TypeFormControl()
		{
			DataContext = Model.Instance;
			InitializeComponent();
			NotifyPropertyChanged("IsAssetTypeSelected");

			// Both properties are registered without change callbacks, so per-instance
			// value-changed handlers are attached here; they are the only thing that refreshes the
			// computed properties below.
			DependencyPropertyDescriptor
				.FromProperty(SelectedAssetTypeProperty, typeof(TypeFormControl))
				.AddValueChanged(this, OnSelectionChanged);

            DependencyPropertyDescriptor
                .FromProperty(IsReadOnlyProperty, typeof(TypeFormControl))
                .AddValueChanged(this, OnReadOnlyChanged);
        }

        private void OnReadOnlyChanged(object sender, EventArgs e)
        {
            NotifyPropertyChanged("IsAssetTypeSelected");
            NotifyPropertyChanged("ProfileFileReference");
        }

        private void OnSelectionChanged(object sender, EventArgs e)
		{
			// Clearing and re-selecting the combo item raises SymbolCombo_SelectionChanged, which
			// then writes the same tag back onto the newly selected type.
			updateSymbolCombo();
			NotifyPropertyChanged("IsAssetTypeSelected");
            NotifyPropertyChanged("ProfileFileReference");
		}

		public AssetType SelectedAssetType
		{
			get { return (AssetType)GetValue(SelectedAssetTypeProperty); }
			set { SetValue(SelectedAssetTypeProperty, value); }
		}

		/// <summary>
		/// Holds no value of its own; bindings only see a new value when one of the change handlers
		/// raises PropertyChanged for it.
		/// </summary>
		public bool IsAssetTypeSelected
		{
			get { return SelectedAssetType != null && IsReadOnly == false; }
		}

		public bool IsReadOnly
		{
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

		/// <summary>
		/// The getter builds a new RelayCommand on every read.
		/// </summary>
		public ICommand SetProfileFotoCommand => new RelayCommand(
			param => SetProfilePhoto(),
			param => CanSetProfilePhoto());

		private bool CanSetProfilePhoto()
		{
			return SelectedAssetType != null && IsReadOnly == false;
		}

        public async void SetProfilePhoto()
        {
            // Repeats the command's CanExecute check because this public method can also be called
            // directly.
            if (!CanSetProfilePhoto())
            {
                return;
            }

			var dlg = new OpenFileDialog();

			var filterSB = "Bild Datei (*.jpg;*.png;*.gif;*.bmp)|*.jpg;*.jpeg;*.png;*.gif;*.bmp|";
			filterSB += "JPEG File Interchange Format (*.jpg)|*.jpg;*.jpeg|";
			filterSB += "Portable Network Graphics (*.png)|*.png|";
			filterSB += "Graphics Interchange Format (*.gif)|*.gif|";
			filterSB += "Windows Bitmap (*.bmp)|*.bmp";

			dlg.Filter = filterSB;

			if(dlg.ShowDialog() == true)
			{
				string picturePath = dlg.FileName;

				// A failed upload leaves the photos as they were.
				FileReference fileReference = await Model.Instance.Client.UploadFileAsync2(picturePath);
				if (fileReference == null)
				{
					return;
				}

				// Demoting every existing default leaves the new document as the only
				// "profile_foto,default" entry, so ProfileFileReference, which takes the first
				// match, finds it. For example, with one old default photo present, that photo
				// becomes "profile_foto" and the appended upload becomes the default.
				foreach (var document in SelectedAssetType.Documents)
				{
					if (document.DocumentType.Equals("profile_foto,default"))
					{
						document.DocumentType = "profile_foto";
					}
				}

				Document document2 = new Document() { DocumentType = "profile_foto,default", FileReferenceID = fileReference.FileReferenceID, FileReference = fileReference };

				SelectedAssetType.Documents.Add(document2);

				NotifyPropertyChanged("ProfileFileReference");
			}
		}

		public ICommand OpenProfilePhotoCommand => new RelayCommand(
			param => OpenProfilePhoto(),
			param => CanOpenProfilePhoto());

		private bool CanOpenProfilePhoto()
		{
			// Opening is the read-only counterpart of setting, which needs an editable form, so
			// the two commands are never enabled together.
			return SelectedAssetType != null && IsReadOnly == true && ProfileFileReference != null;
		}

		public async void OpenProfilePhoto()
		{
            if (!CanOpenProfilePhoto())
            {
                return;
            }

            await FileManager.Instance.OpenFile(ProfileFileReference);
		}

		public FileReference ProfileFileReference
		{
            get
            {
                if (SelectedAssetType != null && SelectedAssetType.Documents != null)
                {
                    // Matching is exact, so documents typed only "profile_foto" are never returned
                    // here.
                    var documentProfileFoto = SelectedAssetType.Documents.Where(a => a.DocumentType == "profile_foto,default").FirstOrDefault();

                    if(documentProfileFoto != null)
                    {
                        return documentProfileFoto.FileReference;
                    }
                }
                return null;
            } 
		}

		private void updateSymbolCombo()
		{
			// Cleared first so that a type whose symbol has no matching icon shows an empty combo
			// instead of keeping the previous type's icon.
			SymbolCombo.SelectedItem = null;
			if(SelectedAssetType != null)
			{
				string tag = SelectedAssetType.Symbol;
				// A null or an empty symbol both fall back to the "default" tag.
				if (tag == null)
				{
					tag = "default";
				}
				if (tag.Length < 1)
				{
					tag = "default";
				}
				foreach (var ai in Model.Instance.AssetIconList)
				{
					if (ai.Tag == tag)
					{
						SymbolCombo.SelectedItem = ai;
						return;
					}
				}
			}
		}

		private void SymbolCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The null checks cover the combo being cleared in updateSymbolCombo and selection
			// events raised before SymbolCombo is assigned.
			if (SelectedAssetType != null && SymbolCombo != null && SymbolCombo.SelectedItem != null)
			{
				SelectedAssetType.Symbol = ((AssetIcon)SymbolCombo.SelectedItem).Tag;
			}
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		public void NotifyPropertyChanged(string propName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
		}

		private void ButtonClearAttributeType_Click(object sender, RoutedEventArgs e)
		{
			SelectedAssetType.AttributeGroup = null;
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                // Shell execution hands the link's URI to the system's default handler; any
                // failure to start it is ignored, and marking the event handled keeps WPF from
                // navigating as well.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            }
            catch (Exception)
            {
            }
            e.Handled = true;
        }
    }
}
