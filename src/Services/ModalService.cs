using System;

namespace CyteNix.Services
{
    /// <summary>
    /// Asks the user to confirm an action; the page renders the popup and re-renders on <see cref="OnChange"/>.
    /// </summary>
    public class ModalService
    {
        private Action onConfirm;

        /// <summary>
        /// Raised when the popup is shown or closed.
        /// </summary>
        public event Action OnChange;

        public bool IsVisible { get; private set; }
        public string Title { get; private set; }
        public string Message { get; private set; }
        public bool IsCancelVisible { get; private set; }

        /// <summary>
        /// Shows the popup; OK runs <paramref name="onConfirm"/>.
        /// </summary>
        public void ShowPopupConfirm(string title, string message, Action onConfirm, bool isCancelVisible)
        {
            Title = title;
            Message = message;
            this.onConfirm = onConfirm;
            IsCancelVisible = isCancelVisible;
            IsVisible = true;
            OnChange?.Invoke();
        }

        /// <summary>
        /// Closes the popup, running the action when it was confirmed.
        /// </summary>
        public void Close(bool isConfirmed)
        {
            IsVisible = false;
            if (isConfirmed)
            {
                onConfirm?.Invoke();
            }
            OnChange?.Invoke();
        }
    }
}
