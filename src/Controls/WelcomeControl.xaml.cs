namespace WindowsPhoneToolbox.Controls
{
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;

    /// <summary>
    /// The welcome control.
    /// </summary>
    public partial class WelcomeControl : UserControl
    {
        #region Fields

        /// <summary>
        /// The _timer.
        /// </summary>
        private readonly DispatcherTimer _timer;

        /// <summary>
        /// The _count.
        /// </summary>
        private int _count;

        /// <summary>
        /// The _max count.
        /// </summary>
        private int _maxCount;

        #endregion
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WelcomeControl"/> class.
        /// </summary>
        public WelcomeControl()
        {
            // A new panel hides itself after two 1000 ms ticks, so about two seconds after
            // creation.
            this.InitializeComponent();
            this._timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1000) };
            this._timer.Tick += this.TimerTick;
            this._maxCount = 2;
            this._timer.Start();
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// The show timer.
        /// </summary>
        /// <param name="seconds">
        /// The seconds.
        /// </param>
        public void ShowTimer(int seconds)
        {
            // Shows the panel and restarts the countdown, and the panel hides after the given
            // number of ticks. Since the count is compared with >= after incrementing, 0 and 1
            // both hide on the first tick.
            Visibility = Visibility.Visible;
            this._count = 0;
            this._maxCount = seconds;
            this._timer.Start();
        }

        /// <summary>
        /// The hide.
        /// </summary>
        public void Hide()
        {
            this._timer.Stop();
            Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The show.
        /// </summary>
        public void Show()
        {
            // Stopping the timer keeps the panel visible until Hide. _count is not reset here;
            // ShowTimer resets it.
            this._timer.Stop();
            Visibility = Visibility.Visible;
        }
        #endregion
        #region Methods

        /// <summary>
        /// The timer tick.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void TimerTick(object sender, EventArgs e)
        {
            this._count++;
            if (this._count >= this._maxCount)
            {
                Visibility = Visibility.Hidden;
                this._count = 0;
                this._timer.Stop();
            }
        }

        #endregion

        private void TextBlockMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // Opens the project site through the shell, normally in the default browser.
            Process.Start("http://project-site.example");
        }

       
    }
}
