/*
 * Keeps a static list of open toast windows and stacks them in the bottom-right corner of their
 * parent window, or of the desktop work area when the parent is null or not loaded. ShowToast
 * builds each toast on the parent's dispatcher thread, adds it, restacks all toasts, then shows
 * it. A toast reports its closing through OnToastClosed, which drops it and restacks the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Eplan.EplAddin.TelsaNix
{
    public static class ToastManager
    {
        private static readonly List<FrmToastWPF> _activeToasts = new();
        private const int ToastSpacing = 5;

        public static void ShowToast(Window parentWindow, string message, string type = "info")
        {
            parentWindow.Dispatcher.Invoke(() =>
            {
                var toast = new FrmToastWPF(parentWindow, message, type, OnToastClosed);

                // Adding before repositioning makes Count include the new toast, so every existing
                // toast shifts up one slot.
                _activeToasts.Add(toast);
                RepositionAllToasts();

                toast.Show();
            });
        }

        private static void OnToastClosed(FrmToastWPF closedToast)
        {
            _activeToasts.Remove(closedToast);
            RepositionAllToasts();
        }

        private static void RepositionAllToasts()
        {
            if (_activeToasts.Count == 0) return;

            // Сортируем по времени создания, чтобы старые были внизу
            _activeToasts.Sort((a, b) => a.CreatedTime.CompareTo(b.CreatedTime));

            for (int i = 0; i < _activeToasts.Count; i++)
            {
                var toast = _activeToasts[i];
                var newPosition = CalculateToastPosition(toast, i);
                toast.SetPosition(newPosition.X, newPosition.Y);
            }
        }

        private static System.Windows.Point CalculateToastPosition(FrmToastWPF toast, int index)
        {
            if (toast.ParentWindow != null && toast.ParentWindow.IsLoaded)
            {
                double parentLeft = toast.ParentWindow.Left;
                double parentTop = toast.ParentWindow.Top;
                double parentWidth = toast.ParentWindow.ActualWidth;
                double parentHeight = toast.ParentWindow.ActualHeight;

                // Позиционируем относительно родительского окна
                double left = parentLeft + parentWidth - toast.Width - 20;
                // Example with toast height 60, parent bottom edge at 800 and three toasts: index
                // 2 gets top 800 - 65 - 20 = 715, index 0 gets 800 - 195 - 20 = 585, so higher
                // indexes sit lower.
                double top = parentTop + parentHeight - (toast.Height + ToastSpacing) * (_activeToasts.Count - index) - 20;

                return new System.Windows.Point(left, top);
            }
            else
            {
                // Резервный вариант - позиционируем относительно рабочего стола
                var workingArea = SystemParameters.WorkArea;
                double left = workingArea.Right - toast.Width - 20;
                double top = workingArea.Bottom - (toast.Height + ToastSpacing) * (_activeToasts.Count - index) - 20;

                return new System.Windows.Point(left, top);
            }
        }


        public static void CloseAllToasts()
        {
            // Loops over a copy, so the list may change while toasts close.
            foreach (var toast in _activeToasts.ToArray())
            {
                toast.Close();
            }
            // Empties the list whether or not closing already removed entries.
            _activeToasts.Clear();
        }
    }
}
