using System;
using SpecMap.Utils;

namespace PP4P3D_Business_Logic.Controls.ProgressBar
{
    /// <summary>
    /// Drives one progress window for a long load: a title, stages of 100 units each, the stage's
    /// name, a message and a Cancel button. The window runs on its own thread so that it repaints
    /// while the caller works; Cancel sets IsCancellationRequested, raises OnProgressCancelled on
    /// that thread and closes the window. The other calls only change the window's state.
    /// </summary>
    public static class ProgressBarController
    {
        internal static readonly ProgressBarState State = new ProgressBarState();

        public static event Action OnProgressCancelled;

        public static bool IsCancellationRequested { get; private set; }

        public static bool IsRunning { get; private set; }

        public static void Start(bool isCancellable)
        {
            IsCancellationRequested = false;
            State.Reset(isCancellable);
            IsRunning = true;
            ProgressBarWindow.Open(State);
        }

        /// <summary>Closes the window; isCancelled tells whether the work ended by a cancel.</summary>
        public static void Stop(bool isCancelled)
        {
            IsCancellationRequested = isCancelled;
            IsRunning = false;
            ProgressBarWindow.CloseCurrent();
        }

        public static void SetTitle(string title) => State.Title = title;

        public static void SetMaxStages(int maxStages) => State.MaxStages = maxStages;

        public static void SetStageName(string stageName) => State.StageName = stageName;

        public static void SetMessage(string message) => State.Message = message;

        public static void IncrementProgress(double units) => State.Progress += units;

        /// <summary>Moves on by the given number of stages; a non-empty name becomes the stage name.</summary>
        public static void IncrementStage(string stageName, int stages)
        {
            State.Stage += stages;
            State.Progress = 0;
            if (!string.IsNullOrEmpty(stageName))
                State.StageName = stageName;
        }

        internal static void Cancel()
        {
            IsCancellationRequested = true;
            OnProgressCancelled?.Invoke();
            Stop(true);
        }
    }

    /// <summary>What the progress window shows; the bar's value counts 100 units per stage.</summary>
    internal sealed class ProgressBarState : DataContextBase
    {
        private string _title = string.Empty, _stageName = string.Empty, _message = string.Empty;
        private int _maxStages = 1, _stage;
        private double _progress;

        public bool IsCancellable { get; private set; }
        public string Title { get => _title; set { _title = value; FirePropertyChanged(nameof(Title)); } }
        public string StageName { get => _stageName; set { _stageName = value; FirePropertyChanged(nameof(StageName)); } }
        public string Message { get => _message; set { _message = value; FirePropertyChanged(nameof(Message)); } }
        public int MaxStages { get => _maxStages; set { _maxStages = Math.Max(1, value); FirePropertiesChanged(nameof(Maximum), nameof(Value)); } }
        public int Stage { get => _stage; set { _stage = value; FirePropertyChanged(nameof(Value)); } }
        public double Progress { get => _progress; set { _progress = value; FirePropertyChanged(nameof(Value)); } }
        public double Maximum => _maxStages * 100.0;
        public double Value => Math.Min(Maximum, _stage * 100.0 + Math.Min(100.0, _progress));

        public void Reset(bool isCancellable)
        {
            IsCancellable = isCancellable;
            _title = _stageName = _message = string.Empty;
            _maxStages = 1;
            _stage = 0;
            _progress = 0;
            FirePropertiesChanged(nameof(IsCancellable), nameof(Title), nameof(StageName), nameof(Message), nameof(Maximum), nameof(Value));
        }
    }
}
