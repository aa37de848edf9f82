/*
 * Keeps an unsaved-changes flag on a Caliburn.Micro screen and mirrors it into the hosting
 * window's title by appending a marker.
 */
using System.Windows;
using Caliburn.Micro;

namespace MelnoRia.JunctionManager.Framework
{
    /// <summary>
    /// A screen that knows whether it holds unsaved changes and shows it in its window's title.
    /// </summary>
    public class StatefullTitleScreen : Screen
    {
        private const string DirtyMark = " *";

        private bool _dirty;
        private Window _window;
        private string _title;

        public void MakeDirty()
        {
            _dirty = true;
            UpdateTitle();
        }

        public bool IsDirty()
        {
            return _dirty;
        }

        public void Clean()
        {
            _dirty = false;
            UpdateTitle();
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            // The window's title is captured once when the view loads. Later title changes made
            // outside this class are overwritten by the next update.
            _window = view as Window;
            if (_window != null)
                _title = _window.Title;
            UpdateTitle();
        }

        private void UpdateTitle()
        {
            // Before the view has loaded no window is known, so MakeDirty and Clean only set the
            // flag, and OnViewLoaded applies it afterwards.
            if (_window != null)
                _window.Title = _dirty ? _title + DirtyMark : _title;
        }
    }
}
