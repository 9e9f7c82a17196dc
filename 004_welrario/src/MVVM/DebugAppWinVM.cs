/*
 * Backs a confirmation dialog hosted in a PasswordCheckWindow. The OK button or the Enter key runs
 * the optional SubAction, records OK and closes the window. Cancel records Cancel and closes it.
 * Result starts as Cancel, so a dialog closed any other way still reads as cancelled.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using welrario.OPWIN;
using System;
using System.Windows;
using System.Windows.Input;

namespace welrario.MVVM
{
    public class DebugAppWinVM:ObservableObject
    {
        private string _Message;
        public string Message
        { get { return _Message; } set { SetProperty(ref _Message, value); } }
        /// <summary>
        /// Runs before Result is set to OK and before the window closes; null skips it.
        /// </summary>
        public Action? SubAction { get; set; }
        public RelayCommand<object> ButtonCommand { get; set; }
        public RelayCommand<object> CancelButtonCommand { get; set; }

        public MessageBoxResult Result { get; set; } = MessageBoxResult.Cancel;

        private bool _IsCancel;
        public bool IsCancel
        { get { return _IsCancel; } set { SetProperty(ref _IsCancel, value); } }
        public ICommand KeyDownCommand { get; set; }
        public DebugAppWinVM()
        {
            ButtonCommand = new RelayCommand<object>(ButtonClick);
            CancelButtonCommand = new RelayCommand<object>(CancelButton);
            KeyDownCommand = new RelayCommand<KeyEventArgs>(KeyDown);
        }

        public void KeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // The key event carries no window, so the PasswordCheckWindow is found by walking
                // up from the element that raised it.
                var win = accelerlib.WPFUIHelper.GetParentObject<PasswordCheckWindow>(e.Source as DependencyObject);
                ButtonClick(win);
            }
        }
        private void ButtonClick(object win)
        {
            if (SubAction != null)
            {
                SubAction();
            }
            Result = MessageBoxResult.OK;
            (win as PasswordCheckWindow).Close();
        }
        private void CancelButton(object win)
        {
            Result = MessageBoxResult.Cancel;
            (win as PasswordCheckWindow).Close();
        }
    }
}
