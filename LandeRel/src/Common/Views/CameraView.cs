/*
 * Declares the state shared between XAML and the platform renderer. Camera and ImageQualityLevel
 * flow to the renderer, and FlashMode and FlashAvailable are two-way. The two commands are filled
 * in from the renderer side. The Raise methods only fire the events on the calling thread, so
 * handlers must move UI work to the main thread themselves.
 */
using System;
using System.Windows.Input;
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using Xamarin.Forms;

namespace LandeRel.Common.Views
{
    /// <summary>
    /// Camera preview. The platform renderer opens the camera, sets TakePhotoCommand and
    /// ChangeFlashModeCommand, writes FlashMode and FlashAvailable back, and raises the capture
    /// events, which may arrive on a background thread.
    /// </summary>
    public class CameraView : View
    {
        /// <summary>
        /// Defaults to the rear camera when XAML sets nothing.
        /// </summary>
        public static readonly BindableProperty CameraProperty = BindableProperty.Create(
            nameof(Camera), typeof(CameraOptions), typeof(CameraView), CameraOptions.Rear);

        /// <summary>
        /// Defaults to the enum's zero value.
        /// </summary>
        public static readonly BindableProperty ImageQualityLevelProperty = BindableProperty.Create(
            nameof(ImageQualityLevel), typeof(QualityLevel), typeof(CameraView), default(QualityLevel));

        /// <summary>
        /// Two-way so a mode the renderer writes back reaches the bound source.
        /// </summary>
        public static readonly BindableProperty FlashModeProperty = BindableProperty.Create(
            nameof(FlashMode), typeof(CameraFlashMode), typeof(CameraView), CameraFlashMode.Off, BindingMode.TwoWay);

        /// <summary>
        /// Stays false until the renderer reports a flash.
        /// </summary>
        public static readonly BindableProperty FlashAvailableProperty = BindableProperty.Create(
            nameof(FlashAvailable), typeof(bool), typeof(CameraView), false, BindingMode.TwoWay);

        /// <summary>
        /// Null until set, so anything invoking it must check for null.
        /// </summary>
        public static readonly BindableProperty TakePhotoCommandProperty = BindableProperty.Create(
            nameof(TakePhotoCommand), typeof(ICommand), typeof(CameraView));

        public static readonly BindableProperty ChangeFlashModeCommandProperty = BindableProperty.Create(
            nameof(ChangeFlashModeCommand), typeof(ICommand), typeof(CameraView));

        /// <summary>
        /// Carries the captured photo; BarcodeScannerPage decodes its Data.
        /// </summary>
        public event EventHandler<MediaCapturedEventArgs> MediaCaptured;

        /// <summary>
        /// A plain Action with no sender or arguments, raised before the capture result arrives.
        /// </summary>
        public event Action MediaCapturing;

        public CameraOptions Camera
        {
            get => (CameraOptions)GetValue(CameraProperty);
            set => SetValue(CameraProperty, value);
        }

        public QualityLevel ImageQualityLevel
        {
            get => (QualityLevel)GetValue(ImageQualityLevelProperty);
            set => SetValue(ImageQualityLevelProperty, value);
        }

        public CameraFlashMode FlashMode
        {
            get => (CameraFlashMode)GetValue(FlashModeProperty);
            set => SetValue(FlashModeProperty, value);
        }

        public bool FlashAvailable
        {
            get => (bool)GetValue(FlashAvailableProperty);
            set => SetValue(FlashAvailableProperty, value);
        }

        public ICommand TakePhotoCommand
        {
            get => (ICommand)GetValue(TakePhotoCommandProperty);
            set => SetValue(TakePhotoCommandProperty, value);
        }

        public ICommand ChangeFlashModeCommand
        {
            get => (ICommand)GetValue(ChangeFlashModeCommandProperty);
            set => SetValue(ChangeFlashModeCommandProperty, value);
        }

        /// <summary>
        /// With no subscribers this does nothing.
        /// </summary>
        public void RaiseMediaCaptured(MediaCapturedEventArgs e)
        {
            MediaCaptured?.Invoke(this, e);
        }

        public void RaiseMediaCapturing()
        {
            MediaCapturing?.Invoke();
        }
    }
}
