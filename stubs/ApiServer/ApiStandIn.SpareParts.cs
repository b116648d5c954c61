// Stand-in for the spare-parts API (/spareparts: product finders, image-recognition mappings) and
// the image-recognition API (/imagerecognition: home, predictions).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    public sealed partial class ApiStandIn
    {
        #region Fields

        /// <summary>
        /// Models score at least this to be predicted.
        /// </summary>
        const double MinimumScore = 0.2;

        JObject mFinders;
        readonly ConcurrentDictionary<string, JObject> mPredictions = new ConcurrentDictionary<string, JObject>();

        #endregion

        #region /spareparts routes

        void LoadFinders(JObject finders) => mFinders = finders;

        JObject Finder(string type) => mFinders["finders"].Cast<JObject>()
            .FirstOrDefault(f => string.Equals((string)f["type"], type, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// GET productfinders/data/{m}, productfinder/data/{m}/{type}, imagerecognition/mapping/{m}/{type}.
        /// </summary>
        Reply RouteSpareParts(Request request)
        {
            var s = request.Segments;
            if (request.Is("GET", 4) && s[1] == "productfinders" && s[2] == "data")
            {
                return Json(new JObject
                {
                    ["data"] = new JObject
                    {
                        ["title"] = mFinders["title"],
                        ["subTitle"] = mFinders["subTitle"],
                        ["productfinders"] = new JArray(mFinders["finders"].Select(f => new JObject
                        {
                            ["title"] = f["title"],
                            ["subTitle"] = f["subTitle"],
                            ["imagePath"] = f["imagePath"],
                            ["itemCount"] = CountItems(f["tree"]),
                            ["type"] = f["type"],
                            ["baseImagePath"] = f["baseImagePath"]
                        }))
                    }
                });
            }
            if (request.Is("GET", 5) && s[1] == "productfinder" && s[2] == "data")
            {
                var finder = Finder(s[4]);
                if (finder == null)
                {
                    return NotFound("Product finder", s[4]);
                }
                var data = (JObject)finder["tree"].DeepClone();
                data.AddFirst(new JProperty("baseImagePath", finder["baseImagePath"]));
                data.AddFirst(new JProperty("mainTitle", finder["mainTitle"]));
                data["id"] = finder["type"];
                return Json(new JObject { ["data"] = data });
            }
            if (request.Is("GET", 5) && s[1] == "imagerecognition" && s[2] == "mapping")
            {
                var mapping = ((JObject)mFinders["mappings"]).Properties()
                    .FirstOrDefault(p => string.Equals(p.Name, s[4], StringComparison.OrdinalIgnoreCase));
                return mapping != null ? Json(new JObject { ["data"] = mapping.Value.DeepClone() }) : NotFound("Mapping", s[4]);
            }
            return Error(404, "No such route");
        }

        /// <summary>
        /// The items a finder leads to: nodes with neither children nor a next step.
        /// </summary>
        static int CountItems(JToken node)
        {
            var children = node["children"] as JArray;
            if (children == null || children.Count == 0)
            {
                return node["childrenType"] == null ? 1 : 0;
            }
            return children.Sum(CountItems);
        }

        #endregion

        #region /imagerecognition routes

        /// <summary>
        /// GET api (home), POST api/Actuators/Predictions (raw image bytes), PUT
        /// api/Actuators/Predictions/{id} (the prediction with the user's ExpectedModel). Every
        /// request needs the Basic credentials of the settings (401 challenge otherwise).
        /// </summary>
        Reply RouteImageRecognition(Request request)
        {
            var s = request.Segments;
            var global = mSettings["global"];
            var expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{global["ImageRecognitionUserName"]}:{global["ImageRecognitionPw"]}"));
            if (request.Context.Request.Headers["Authorization"] != expected)
            {
                var reply = Error(401, "Credentials required");
                reply.Challenge = "Basic realm=\"imagerecognition\"";
                return reply;
            }
            var predictionsUrl = $"{BaseUrl}/imagerecognition/api/Actuators/Predictions";
            if (request.Is("GET", 2) && s[1] == "api")
            {
                return Json(new JObject
                {
                    ["dtoTypeId"] = "Home",
                    ["dtoCreatedDate"] = DateTime.UtcNow,
                    ["thisUrl"] = $"{BaseUrl}/imagerecognition/api",
                    ["actuatorsPredictionsPostUrl"] = predictionsUrl
                });
            }
            if (s.Length < 4 || s[1] != "api" || s[2] != "Actuators" || s[3] != "Predictions")
            {
                return Error(404, "No such route");
            }
            if (request.Is("POST", 4))
            {
                if (request.Body.Length == 0)
                {
                    return Error(400, "No image");
                }
                var id = Guid.NewGuid().ToString();
                var prediction = new JObject
                {
                    ["dtoTypeId"] = "Prediction",
                    ["dtoCreatedDate"] = DateTime.UtcNow,
                    ["thisUrl"] = $"{predictionsUrl}/{id}",
                    ["expectedModel"] = null,
                    ["predictedModels"] = Predict(request.Body),
                    ["predictionDate"] = DateTime.UtcNow,
                    ["predictionId"] = id
                };
                mPredictions[id] = prediction;
                return Json(prediction);
            }
            if (request.Is("PUT", 5))
            {
                if (!mPredictions.TryGetValue(s[4], out var prediction))
                {
                    return NotFound("Prediction", s[4]);
                }
                var update = JObject.Parse(Encoding.UTF8.GetString(request.Body));
                lock (prediction)
                {
                    prediction["expectedModel"] = update.GetValue("expectedModel", StringComparison.OrdinalIgnoreCase)?.DeepClone();
                    return Json(prediction.DeepClone());
                }
            }
            return Error(405, "Method not allowed");
        }

        /// <summary>
        /// Scores every model of the mappings by the byte-histogram intersection of the upload with
        /// the model's reference images (1 = same byte distribution, e.g. the same file); the models
        /// scoring at least MinimumScore, best first.
        /// </summary>
        JObject Predict(byte[] upload)
        {
            var histogram = Histogram(upload);
            var scores = mFinders["mappings"].Cast<JProperty>().SelectMany(m => m.Value.Cast<JProperty>())
                .Select(model => (model.Name, Score: model.Value
                    .Select(file => Path.Combine(mDataDirectory, "files", (string)file))
                    .Where(File.Exists)
                    .Select(path => Histogram(File.ReadAllBytes(path)).Zip(histogram, Math.Min).Sum())
                    .DefaultIfEmpty(0).Max()))
                .Where(m => m.Score >= MinimumScore)
                .OrderByDescending(m => m.Score);
            var result = new JObject();
            foreach (var (name, score) in scores)
            {
                result[name] = Math.Round(score, 4);
            }
            return result;
        }

        static double[] Histogram(byte[] bytes)
        {
            var histogram = new double[256];
            foreach (var b in bytes)
            {
                histogram[b] += 1.0 / bytes.Length;
            }
            return histogram;
        }

        #endregion
    }
}
