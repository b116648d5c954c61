/*
 * A WebView subclass whose public OnVideoLoaded delegate defaults to null.
 */
using System;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models.CatalogApi;
using Xamarin.Forms;

namespace LandeRel.Common.Views
{
    public class VideoView : WebView
    {
        public Action OnVideoLoaded;
        public VideoView()
        {
        }
    }
}
