/*
 * Lists the image recognition states: ready, processing, no results, no service, wait.
 */
namespace LandeRel.ImageRecognition
{
    public enum ImageRecognitionStatus
    {
        Ready,
        Processing,
        NoResults,
        NoService,
        Wait
    }
}
