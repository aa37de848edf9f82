/*
 * Lists the XML mapping files found in a "mappings" folder beside the running assembly and shows
 * each one in the main window as a JunctionMappingInfo. The constructor loads every file and gives
 * each item one shared delete action, which removes the item from the list and deletes its file. A
 * CollectionChanged handler hands that same action to items added later, such as those created by
 * AddNew. AddNew reopens a file-name dialog until the name is not already taken, then creates the
 * file and opens its project info editor once the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Caliburn.Micro;
using MelnoRia.JunctionManager.Controls;
using MelnoRia.JunctionManager.Core.Data;
using MelnoRia.JunctionManager.Elements;
using MelnoRia.JunctionManager.Views;

namespace MelnoRia.JunctionManager.ViewModels
{
    public class MainViewModel : Screen
    {
        private readonly ObservableCollection<JunctionMappingInfo> _results = new ObservableCollection<JunctionMappingInfo>();
        private JunctionMappingInfo _selectedMapping;
        private bool _mappingsExist;

        /// <summary>
        /// Set by each constructor call, so it holds the most recently created instance.
        /// </summary>
        public static MainViewModel Last { get; private set; }

        public MainViewModel()
        {
            Last = this;
            _results.Clear();

            IEnumerable<string> mappings = GetMappings();
            foreach (var mapping in mappings)
            {
                var res = XmlJunctionMapping.Load(mapping);
                // The display name is the part after the last backslash, e.g.
                // "C:\app\mappings\web.xml" becomes "web.xml"; a path without a backslash is used
                // whole. The delete action later joins this name back onto the mappings folder.
                _results.Add(new JunctionMappingInfo(mapping.Contains("\\") ? mapping.Substring(mapping.LastIndexOf("\\", StringComparison.Ordinal)+1) : mapping, res));
            }
            
            var delete = new Action<JunctionMappingInfo>(m =>
                             {
                                 if (m == null)
                                     return;

                                 Mappings.Remove(m);
                                 // The file path is rebuilt from the item's name, so the name must
                                 // be a bare file name in the mappings folder to match a file; a
                                 // missing file is skipped without error.
                                 string filepath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "mappings\\", m.Name);
                                 if(File.Exists(filepath))
                                    File.Delete(filepath);
                             });

            foreach (var m in _results)
            {
                m.OnDelete = delete;
            }
            // Attached after the initial load, so loaded items get the delete action from the loop
            // above and only later additions pass through here.
            _results.CollectionChanged += (sender, args) =>
                                              {
                                                  if (args.NewItems != null && args.NewItems.Count > 0)
                                                  {
                                                      args.NewItems.OfType<JunctionMappingInfo>().ToList().ForEach(a => a.OnDelete = delete);
                                                  }
                                              };
        }

        protected override void OnViewLoaded(object view)
        {
            if (view is Window)
                (view as Window).Title = "JunctionManager";

            base.OnViewLoaded(view);
        }


        public JunctionMappingInfo SelectedMapping
        {
            get { return _selectedMapping; }
            set { _selectedMapping = value;
            NotifyOfPropertyChange(() => SelectedMapping);
            }
        }

        public ObservableCollection<JunctionMappingInfo> Mappings { get {return _results; } }

        public bool MappingsExist
        {
            get { return _mappingsExist; }
            private set { _mappingsExist = value; NotifyOfPropertyChange(() => MappingsExist);}
        }

        private IEnumerable<string> GetMappings()
        {
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string mappingsDir = Path.Combine(path, "mappings");
            if (!Directory.Exists(mappingsDir))
            {
                Directory.CreateDirectory(mappingsDir);
            }
            // Set to true whenever the folder lookup runs, whether or not any XML file is found.
            MappingsExist = true;

            // Searches only the top level of the folder and returns full paths.
            return Directory.GetFiles(mappingsDir, "*.xml");
        }

        public void AddNew()
        {
            // The dialog is shown again whenever the callback flags a name clash; retry is reset
            // before each showing, so a cancelled or successful dialog ends the loop.
            bool retry;
            do
            {
                var dia = new CreateFileView();
                retry = false;
                dia.OnCompleted += (filePath) =>
                {
                    if (string.IsNullOrEmpty(filePath))
                        return;

                    // "web" becomes "web.xml"; this suffix check is case-sensitive.
                    if (!filePath.EndsWith(".xml"))
                        filePath += ".xml";

                    //test if file already exists
                    if (GetMappings().Any((m) => string.Equals(Path.GetFileName(m), filePath, StringComparison.OrdinalIgnoreCase)))
                    {
                        // Existing file names were compared ignoring case; after this message the
                        // do-while loop in AddNew opens a fresh dialog.
                        MessageBox.Show("File exists already, if you want to edit it, select it from the overview.");
                        retry = true;
                        return;
                    }

                    string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                    // The new item receives the delete action through the CollectionChanged
                    // handler when it is added below.
                    var next = new JunctionMappingInfo(filePath, XmlJunctionMapping.CreateNew(Path.Combine(path, "mappings\\", filePath)));
                    Mappings.Add(next);
                    NotifyOfPropertyChange(()=>Mappings);

                    // Hooked inside the callback, so only a newly created mapping opens its
                    // project info editor, and only after the dialog window has closed.
                    dia.Closed += (sender, args) => //edit project info directly
                        next.EditProjectInfo();
                };
                dia.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dia.ShowInTaskbar = false;
                dia.Owner = GetView() as Window;
                dia.ShowDialog();
            } while (retry);
        }

        public void RefreshUi()
        {
            // Makes the list in the main view regenerate its item display before Mappings raises a
            // change notification; if the view is not a MainView, only the notification is raised.
            if (GetView() is MainView)
            {
                (GetView() as MainView).Mappings.Items.Refresh();
            }
            NotifyOfPropertyChange(() => Mappings);
        }
    }
}
