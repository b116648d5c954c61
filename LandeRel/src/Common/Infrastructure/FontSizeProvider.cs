using System;
using System.ComponentModel;

namespace LandeRel.Common.Infrastructure
{
    /// <summary>
    /// The app-wide extra text size of section contents, changed by the text-size bubble; XAML binds
    /// to SectionContentSize of Instance.
    /// </summary>
    public sealed class FontSizeProvider : INotifyPropertyChanged
    {
        private const double DefaultSectionContentSize = 14d;
        private const double IncreaseStep = 2d;
        private int mAdditionalIncrease;

        public static FontSizeProvider Instance { get; } = new FontSizeProvider();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The number of steps the text can grow.
        /// </summary>
        public int MaxIncrease => 4;

        /// <summary>
        /// Steps above the default size, 0 to MaxIncrease.
        /// </summary>
        public int AdditionalIncrease => mAdditionalIncrease;

        public double SectionContentSize => DefaultSectionContentSize + mAdditionalIncrease * IncreaseStep;

        public void IncreaseTextSize() => SetAdditionalIncrease(mAdditionalIncrease + 1);

        public void DecreaseTextSize() => SetAdditionalIncrease(mAdditionalIncrease - 1);

        private void SetAdditionalIncrease(int additionalIncrease)
        {
            additionalIncrease = Math.Max(0, Math.Min(MaxIncrease, additionalIncrease));
            if (additionalIncrease == mAdditionalIncrease)
            {
                return;
            }

            mAdditionalIncrease = additionalIncrease;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AdditionalIncrease)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SectionContentSize)));
        }
    }
}
