/*
 * Supplies image bytes asynchronously at a requested QualityLevel.
 */
using System.Threading.Tasks;
using LandeRel.Common.Extensions;

namespace LandeRel.Common.Infrastructure
{
    public interface IImageGalleryService
    {
        Task<byte[]> GetImageBytes(QualityLevel imageQualityLevel);
    }
}
