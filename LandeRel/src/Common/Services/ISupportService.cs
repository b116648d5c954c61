/*
 * Returns the support entries as a list of SupportItem models.
 */
using System.Collections.Generic;
using LandeRel.Common.Models;
using LandeRel.Common.Services;
using LandeRel.Common.Views;

namespace LandeRel.Common.Services
{
    public interface ISupportService
    {
        IList<SupportItem> GetSupportItems();
    }
}
