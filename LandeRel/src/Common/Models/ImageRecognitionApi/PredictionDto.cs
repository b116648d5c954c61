/*
 * Image recognition prediction: expected model, a double per predicted model key, prediction time
 * and id.
 */
using System;
using System.Collections.Generic;

namespace LandeRel.Common.Models.ImageRecognitionApi
{
    public class PredictionDto:BaseDto, ICloneable
    {
        public string ExpectedModel { get; set; }
        public Dictionary<string, double> PredictedModels { get; set; }
        public DateTime PredictionDate { get; set; }
        public string PredictionId { get; set; }

        /// <summary>
        /// Shallow copy: the clone shares the same PredictedModels dictionary with the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
