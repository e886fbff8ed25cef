// Stand-in for the host's CommonControlsLibrary: PatientFieldsForm builds the add/edit patient form from the field
// setup: one labelled editor per field, bound two-way to the BindablePatient (text boxes, date picker, radio buttons,
// picture with a browse button, category check boxes with a button that opens the category setup).
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using BusinessSystemExternalControlsLibrary.Controls;
using CommonControlsLibrary.Model;
using Microsoft.Win32;

namespace CommonControlsLibrary.Implementation
{
    internal static class PatientFieldsForm
    {
        #region Methods

        internal static UIElement Build(IEnumerable<PatientField> fields, BindablePatient patient, PatientFieldsSetupConfiguration config)
        {
            var grid = new Grid { Margin = new Thickness(4) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            foreach (PatientField field in fields)
            {
                FrameworkElement editor = CreateEditor(field.ID, patient, config);
                int row = grid.RowDefinitions.Count;
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var label = new TextBlock
                {
                    Text = field.TranslatedName + (field.IsRequired ? " *" : string.Empty),
                    Margin = new Thickness(0, 3, 8, 3),
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetRow(label, row);
                grid.Children.Add(label);

                editor.Margin = new Thickness(0, 3, 0, 3);
                Grid.SetRow(editor, row);
                Grid.SetColumn(editor, 1);
                grid.Children.Add(editor);
            }

            return grid;
        }

        private static FrameworkElement CreateEditor(string id, BindablePatient patient, PatientFieldsSetupConfiguration config)
        {
            switch (id)
            {
                case "Gender":
                    return CreateChoice(patient, "Male", "IsMale", "Female", "IsFemale");
                case "ActivePatient":
                    return CreateChoice(patient, "Active", "IsActive", "Inactive", "IsNotActive");
                case "BirthDate":
                    var datePicker = new DatePicker { HorizontalAlignment = HorizontalAlignment.Left, MinWidth = 150 };
                    datePicker.SetBinding(DatePicker.SelectedDateProperty, CreateBinding(patient, "BirthDate"));
                    return datePicker;
                case "Image":
                    return CreateImageEditor(patient, config);
                case "Category":
                    return CreateCategoryEditor(patient, config);
            }

            var textBox = new TextBox();
            textBox.SetBinding(TextBox.TextProperty, CreateBinding(patient, id));
            textBox.IsReadOnly = id == "PatientNo" && patient.IsAutomaticNumbering;
            if (id == "Comments")
            {
                textBox.AcceptsReturn = true;
                textBox.TextWrapping = TextWrapping.Wrap;
                textBox.MinHeight = 60;
            }
            return textBox;
        }

        private static Binding CreateBinding(BindablePatient patient, string path)
        {
            return new Binding(path) { Source = patient, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
        }

        /// <summary>
        /// Two radio buttons, each in a group of its own: BindablePatient unchecks the other one.
        /// </summary>
        private static FrameworkElement CreateChoice(BindablePatient patient, string firstText, string firstPath, string secondText, string secondPath)
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            var first = new RadioButton { Content = firstText, GroupName = firstPath, Margin = new Thickness(0, 0, 12, 0) };
            first.SetBinding(ToggleButton.IsCheckedProperty, CreateBinding(patient, firstPath));
            var second = new RadioButton { Content = secondText, GroupName = secondPath };
            second.SetBinding(ToggleButton.IsCheckedProperty, CreateBinding(patient, secondPath));
            panel.Children.Add(first);
            panel.Children.Add(second);
            return panel;
        }

        private static FrameworkElement CreateImageEditor(BindablePatient patient, PatientFieldsSetupConfiguration config)
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };

            var image = new Image { Width = 100, Height = 100, Stretch = System.Windows.Media.Stretch.Uniform };
            image.SetBinding(Image.SourceProperty, new Binding("Image") { Source = patient, Mode = BindingMode.OneWay });

            var browse = new Button { Content = "Browse...", VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(8, 0, 0, 0), MinWidth = 70 };
            browse.SetBinding(Control.BackgroundProperty, new Binding("ImageBackgroundColor") { Source = config.ObjButtonBackground, Mode = BindingMode.OneWay });
            browse.Click += (sender, e) => BrowseImage(patient, config);

            panel.Children.Add(image);
            panel.Children.Add(browse);
            return panel;
        }

        private static void BrowseImage(BindablePatient patient, PatientFieldsSetupConfiguration config)
        {
            var dialog = new OpenFileDialog { Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp;*.gif|All files|*.*" };
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            byte[] data = File.ReadAllBytes(dialog.FileName);
            var picture = new BitmapImage();
            using (var stream = new MemoryStream(data))
            {
                picture.BeginInit();
                picture.CacheOption = BitmapCacheOption.OnLoad;
                picture.StreamSource = stream;
                picture.EndInit();
            }

            config.ImageToSave = new Image { Source = picture };
            config.IsImageChanged = true;
            config.ObjButtonBackground.ImageBackgroundColor = null;
            patient.Image = ImageUtility.GetThumbnail(data);
        }

        private static FrameworkElement CreateCategoryEditor(BindablePatient patient, PatientFieldsSetupConfiguration config)
        {
            var checkBox = new FrameworkElementFactory(typeof(CheckBox));
            checkBox.SetBinding(ContentControl.ContentProperty, new Binding("Name"));
            checkBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsSelected") { Mode = BindingMode.TwoWay });
            checkBox.SetBinding(Control.BackgroundProperty, new Binding("Color"));
            checkBox.SetBinding(Control.ForegroundProperty, new Binding("TextColor"));
            checkBox.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 8, 2));

            var categories = new ItemsControl
            {
                ItemTemplate = new DataTemplate { VisualTree = checkBox },
                ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)))
            };
            categories.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Category") { Source = patient, Mode = BindingMode.OneWay });

            var setup = new Button { Content = "Categories...", HorizontalAlignment = HorizontalAlignment.Left, MinWidth = 70, Margin = new Thickness(0, 4, 0, 0) };
            setup.Click += (sender, e) => config.InvokeCategoryFieldsChanged();

            var panel = new StackPanel();
            panel.Children.Add(categories);
            panel.Children.Add(setup);
            return panel;
        }

        #endregion
    }
}
