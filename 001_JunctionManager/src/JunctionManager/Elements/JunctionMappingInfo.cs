/*
 * Wraps one named mapping-load result for display. The user can edit the loaded mapping in a modal
 * dialog, and delete requests are passed on to whatever callback the owner set on OnDelete.
 */
using System;
using System.Dynamic;
using System.Windows;
using Caliburn.Micro;
using MelnoRia.JunctionManager.Core;
using MelnoRia.JunctionManager.Core.Data;
using MelnoRia.JunctionManager.ViewModels;

namespace MelnoRia.JunctionManager.Elements
{
    public class JunctionMappingInfo
    {
        private readonly string _name;
        private readonly Core.IResult<XmlJunctionMapping> _result;

        public Action<JunctionMappingInfo> OnDelete;

        public JunctionMappingInfo(string name, Core.IResult<XmlJunctionMapping> result)
        {
            _name = name;
            _result = result;
        }

        public string Name
        {
            get { return _name; }
        }

        public Core.IResult<XmlJunctionMapping> Result
        {
            get { return _result; }
        }

        public bool CanEditProjectInfo
        {
            // When the result holds no mapping, the edit action is unavailable, so EditProjectInfo
            // is only reached with a value present.
            get { return _result.Value != null; }
        }

        public void EditProjectInfo()
        {
            var vm = new FileViewModel(this);
            // A save writes the mapping and refreshes the main view, which is reached through the
            // static Last reference rather than through an owner.
            vm.OnSave += mapping =>
            {
                mapping.Save();
                MainViewModel.Last.RefreshUi();
            };

            dynamic settings = new ExpandoObject();
            settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            settings.ShowInTaskbar = false;
            settings.Title = Name;

            IoC.Get<IWindowManager>().ShowDialog(vm, null, settings);
        }

        public void Delete()
        {
            // Nothing is removed here; the owner's callback does the actual deletion.
            OnDelete.SafeInvoke(this);
        }
    }
}
