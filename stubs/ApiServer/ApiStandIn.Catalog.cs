// Stand-in for the catalog data API (/catalog-data/{loc}/...) and the catalog services
// (/catalog-svc: datasheet PDFs, HTML pages) plus the files the data names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    public sealed partial class ApiStandIn
    {
        #region Catalog data

        /// <summary>
        /// A product or spare part with what the searches compare.
        /// </summary>
        sealed class Entry
        {
            public JObject Source;
            public string Key;
            public string Text;
            public string[] Words;
            public HashSet<string> Articles;
            public HashSet<string> Eans;
            public HashSet<string> Categories;
            public JObject OrderHints;
        }

        static readonly Regex sSubtreeRegex = new Regex(@"^\s*categories\.id:\s*subtree\(""([^""]*)""\)\s*$");

        readonly List<JObject> mRootCategories = new List<JObject>();
        readonly Dictionary<string, JObject> mCategories = new Dictionary<string, JObject>();
        readonly Dictionary<string, Entry> mProducts = new Dictionary<string, Entry>();
        readonly Dictionary<string, Entry> mSpareParts = new Dictionary<string, Entry>();
        readonly Dictionary<string, string> mPdfTitles = new Dictionary<string, string>();

        void LoadCatalog(JObject catalog)
        {
            foreach (JObject root in catalog["categories"])
            {
                mRootCategories.Add(root);
                AddCategory(root);
            }
            foreach (JObject product in catalog["products"])
            {
                var articles = product["articles"]?["articlesList"]?.Select(a => (string)a["key"]).ToList() ?? new List<string>();
                mProducts[(string)product["key"]] = CreateEntry(product, (string)product["key"],
                    new[] { (string)product["name"], (string)product["productId"] }.Concat(articles), articles,
                    product.SelectTokens("articles.articlesList[*].ean"), product["categories"], product["categoryOrderHints"] as JObject);
            }
            foreach (JObject sparePart in catalog["spareParts"])
            {
                var overview = sparePart["sparePartOverview"];
                var rows = overview.SelectTokens("sparePartArticles.sparePartArticlesList[*]").ToList();
                mSpareParts[(string)overview["key"]] = CreateEntry(sparePart, (string)overview["key"],
                    new[] { (string)overview["name"], (string)overview["productId"] }.Concat(rows.SelectMany(r => new[] { (string)r["key"], (string)r["name"] })),
                    rows.Where(r => (string)r["type"] == "art").Select(r => (string)r["key"]), rows.Select(r => r["ean"]), sparePart["categories"], null);
            }
            foreach (JObject document in catalog.SelectTokens("$..url").Where(u => ((string)u).EndsWith(".pdf")).Select(u => u.Parent.Parent))
            {
                mPdfTitles[Path.GetFileName((string)document["url"])] = (string)(document["description"] ?? document["name"]);
            }
        }

        void AddCategory(JObject category)
        {
            mCategories[(string)category["id"]] = category;
            foreach (JObject child in category["subcategories"] ?? new JArray())
            {
                AddCategory(child);
            }
        }

        static Entry CreateEntry(JObject source, string key, IEnumerable<string> texts, IEnumerable<string> articles, IEnumerable<JToken> eans, JToken categories, JObject orderHints)
        {
            var articleList = articles.ToList();
            var text = string.Join(" ", texts.Concat(new[] { key }).Concat(articleList.Select(a => a.Replace(".", ""))).Where(t => t != null)).ToLowerInvariant();
            return new Entry
            {
                Source = source,
                Key = key,
                Text = text,
                Words = text.Split(new[] { ' ', '-', '/', '(', ')', ',' }, StringSplitOptions.RemoveEmptyEntries),
                Articles = new HashSet<string>(articleList, StringComparer.OrdinalIgnoreCase),
                Eans = new HashSet<string>(eans.Where(e => e != null).Select(e => (string)e)),
                Categories = new HashSet<string>(categories?.Select(c => (string)c) ?? Enumerable.Empty<string>()),
                OrderHints = orderHints
            };
        }

        /// <summary>
        /// The ids of the category and all its descendants; empty for an unknown id.
        /// </summary>
        HashSet<string> Subtree(string id)
        {
            var ids = new HashSet<string>();
            void Add(JObject category)
            {
                ids.Add((string)category["id"]);
                foreach (JObject child in category["subcategories"] ?? new JArray())
                {
                    Add(child);
                }
            }
            if (mCategories.TryGetValue(id, out var root))
            {
                Add(root);
            }
            return ids;
        }

        #endregion

        #region /catalog-data routes

        Reply RouteCatalogData(Request request)
        {
            var s = request.Segments;
            if (request.Method != "GET" || s.Length != 3 && s.Length != 4)
            {
                return Error(404, "No such route");
            }
            var apiKey = (string)mSettings["global"]["ApiKey"];
            if (!string.IsNullOrEmpty(apiKey) && request.Context.Request.Headers["Ocp-Apim-Subscription-Key"] != apiKey)
            {
                return Error(401, "Missing or wrong Ocp-Apim-Subscription-Key");
            }
            switch (s.Length == 3 ? s[2] : s[2] + "/" + (s[3] == "search" ? "search" : "{id}"))
            {
                case "categories":
                    return GetCategories(request);
                case "products/search":
                    return Search(request, mProducts.Values, PartialProduct);
                case "spare-parts/search":
                    return Search(request, mSpareParts.Values, FullSparePart);
                case "products/{id}":
                    return mProducts.TryGetValue(s[3], out var product) ? Json(FullProduct(product.Source)) : NotFound("Product", s[3]);
                case "articles/{id}":
                    var owner = mProducts.Values.FirstOrDefault(p => p.Articles.Contains(s[3]));
                    return owner != null ? Json(FullProduct(owner.Source)) : NotFound("Article", s[3]);
                case "spare-parts/{id}":
                    return mSpareParts.TryGetValue(s[3], out var sparePart) ? Json(FullSparePart(sparePart.Source)) : NotFound("Spare part", s[3]);
                default:
                    return Error(404, "No such route");
            }
        }

        /// <summary>
        /// GET {loc}/categories?rootId&amp;depth&amp;contentFilter: the tree under rootId, cut after
        /// depth levels (none = all), keeping the subcategories that have content of the filter.
        /// </summary>
        Reply GetCategories(Request request)
        {
            var rootId = request["rootId"] ?? "root";
            var root = rootId == "root" ? mRootCategories[0] : mCategories.GetValueOrDefault(rootId);
            if (root == null)
            {
                return NotFound("Category", rootId);
            }
            var depth = ParseInt(request["depth"], "depth") ?? int.MaxValue;
            Func<JObject, bool> keep = (request["contentFilter"] ?? "All").ToLowerInvariant() switch
            {
                "products" => c => HasContent(c, mProducts),
                "spareparts" => c => HasContent(c, mSpareParts),
                "all" => c => true,
                var other => throw new FormatException($"Unknown contentFilter: {other}")
            };
            return Json(CategoryJson(root, Math.Max(depth, 0), keep, true));
        }

        bool HasContent(JObject category, Dictionary<string, Entry> entries)
        {
            var ids = Subtree((string)category["id"]);
            return entries.Values.Any(e => e.Categories.Overlaps(ids));
        }

        JObject CategoryJson(JObject category, int depth, Func<JObject, bool> keep, bool isRoot)
        {
            var json = new JObject
            {
                ["id"] = category["id"],
                ["name"] = category["name"],
                ["slogan"] = category["slogan"],
                ["description"] = category["description"],
                ["hasProducts"] = HasContent(category, mProducts),
                ["hasSpareParts"] = HasContent(category, mSpareParts),
                ["images"] = new JArray(category["images"]?.Select((image, i) => Image((string)image, i)) ?? Enumerable.Empty<JObject>()),
                ["overviews"] = category["overviews"]?.DeepClone() ?? new JArray()
            };
            if (depth > 0 || isRoot)
            {
                json["subcategories"] = new JArray(depth == 0 ? Enumerable.Empty<JObject>() :
                    (category["subcategories"] ?? new JArray()).Cast<JObject>().Where(keep).Select(c => CategoryJson(c, depth - 1, keep, false)));
            }
            return json;
        }

        /// <summary>
        /// GET {loc}/products/search and {loc}/spare-parts/search: text (all words, case-insensitive;
        /// with fuzzy=True a word may also be one edit away from a word of the entry), eanCode
        /// (exact), filter and filter.query (categories.id: subtree("id")), sort
        /// (categoryOrderHints.id asc|desc), limit (-1 = all, default 20) and offset.
        /// </summary>
        Reply Search(Request request, IEnumerable<Entry> entries, Func<JObject, JObject> toJson)
        {
            var words = (request["text"] ?? "").ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var fuzzy = request["fuzzy"] != null && bool.Parse(request["fuzzy"]);
            var ean = request["eanCode"];
            var hits = entries.Where(e => words.All(w => e.Text.Contains(w) || fuzzy && w.Length >= 3 && e.Words.Any(x => EditDistanceAtMostOne(w, x)))
                                          && (ean == null || e.Eans.Contains(ean)));
            foreach (var filter in new[] { request["filter"], request["filter.query"] }.Where(f => f != null))
            {
                var match = sSubtreeRegex.Match(filter);
                if (!match.Success)
                {
                    throw new FormatException($"Unsupported filter: {filter}");
                }
                var ids = Subtree(match.Groups[1].Value);
                hits = hits.Where(e => e.Categories.Overlaps(ids));
            }
            var sort = request["sort"]?.Split(new[] { ' ', '+' }, StringSplitOptions.RemoveEmptyEntries);
            if (sort != null && sort.Length > 0 && sort[0].StartsWith("categoryOrderHints."))
            {
                var category = sort[0].Substring("categoryOrderHints.".Length);
                Func<Entry, double> hint = e => double.TryParse((string)e.OrderHints?[category], System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : double.MaxValue;
                hits = sort.Length > 1 && sort[1] == "desc" ? hits.OrderByDescending(hint) : hits.OrderBy(hint);
            }
            var all = hits.ToList();
            var offset = ParseInt(request["offset"], "offset") ?? 0;
            var limit = ParseInt(request["limit"], "limit") ?? 20;
            if (offset < 0)
            {
                throw new FormatException("'offset' must not be negative");
            }
            var page = all.Skip(offset).Take(limit < 0 ? int.MaxValue : limit).ToList();
            return Json(new JObject
            {
                ["offset"] = offset,
                ["count"] = page.Count,
                ["total"] = all.Count,
                ["first"] = offset == 0,
                ["last"] = offset + page.Count >= all.Count,
                ["results"] = new JArray(page.Select(e => toJson(e.Source)))
            });
        }

        /// <summary>
        /// True when one insertion, deletion, substitution or swap of neighbours turns a into b.
        /// </summary>
        static bool EditDistanceAtMostOne(string a, string b)
        {
            if (Math.Abs(a.Length - b.Length) > 1)
            {
                return false;
            }
            var i = 0;
            while (i < a.Length && i < b.Length && a[i] == b[i])
            {
                i++;
            }
            if (i == a.Length || i == b.Length)
            {
                return true;
            }
            if (a.Length != b.Length)
            {
                return a.Length > b.Length ? a.Substring(i + 1) == b.Substring(i) : a.Substring(i) == b.Substring(i + 1);
            }
            return a.Substring(i + 1) == b.Substring(i + 1) ||
                   i + 1 < a.Length && a[i] == b[i + 1] && a[i + 1] == b[i] && a.Substring(i + 2) == b.Substring(i + 2);
        }

        #endregion

        #region JSON of products and spare parts

        JObject Image(string file, int index)
        {
            var url = $"{BaseUrl}/catalog-data/files/{file}";
            var image = new JObject { ["type"] = "Image", ["key"] = Path.GetFileNameWithoutExtension(file), ["orientation"] = index == 0 ? "PrimaryImageJPG" : "Front" };
            foreach (var size in new[] { "thumbnailSmall", "thumbnail", "small", "medium", "large", "original" })
            {
                image[size] = url;
            }
            return image;
        }

        JObject Gallery(JToken gallery) =>
            new JObject { ["list"] = new JArray(gallery?["list"]?.Select((image, i) => Image((string)image, i)) ?? Enumerable.Empty<JObject>()) };

        /// <summary>
        /// What a search returns of a product; without canBeCombinedWith the app fetches the full one.
        /// </summary>
        JObject PartialProduct(JObject product) => new JObject
        {
            ["productId"] = product["productId"],
            ["key"] = product["key"],
            ["name"] = product["name"],
            ["gallery"] = Gallery(product["gallery"]),
            ["articles"] = new JObject { ["articlesListSize"] = product["articles"]?["articlesList"]?.Count() ?? 0 },
            ["documents"] = product["documents"]?.DeepClone() ?? new JObject { ["list"] = new JArray() },
            ["videos"] = product["videos"]?.DeepClone() ?? new JObject { ["list"] = new JArray() }
        };

        JObject FullProduct(JObject product)
        {
            var json = (JObject)product.DeepClone();
            json.Remove("categories");
            json.Remove("categoryOrderHints");
            json["gallery"] = Gallery(product["gallery"]);
            var articles = new JArray((product["articles"]?["articlesList"] ?? new JArray()).Select(a => new JObject
            {
                ["key"] = a["key"],
                ["gallery"] = Gallery(a["gallery"]),
                ["attributeValues"] = a["attributeValues"]?.DeepClone() ?? new JArray()
            }));
            json["articles"] = new JObject
            {
                ["articlesListSize"] = articles.Count,
                ["attributesList"] = product["articles"]?["attributesList"]?.DeepClone() ?? new JArray(),
                ["articlesList"] = articles
            };
            foreach (var section in new[] { "technicalDataList", "additionalInformation", "characteristics", "applicationPurposes", "documents", "videos", "intendedUseOverviews" })
            {
                json[section] ??= new JObject { ["list"] = new JArray() };
            }
            json["scopeOfDelivery"] ??= new JObject { ["included"] = new JArray(), ["notIncluded"] = new JArray() };
            foreach (var section in new[] { "accessories", "canBeCombinedWith" })
            {
                json[section] = new JObject
                {
                    ["list"] = new JArray((product[section] ?? new JArray()).Where(k => mProducts.ContainsKey((string)k)).Select(k => mProducts[(string)k].Source)
                        .Select(p => new JObject { ["key"] = p["key"], ["name"] = p["name"], ["numberArticles"] = p["articles"]?["articlesList"]?.Count() ?? 0, ["gallery"] = Gallery(p["gallery"]) }))
                };
            }
            json["spareParts"] = new JObject { ["list"] = SparePartOverviews(product["spareParts"]) };
            return json;
        }

        JArray SparePartOverviews(JToken keys) =>
            new JArray((keys ?? new JArray()).Where(k => mSpareParts.ContainsKey((string)k)).Select(k => SparePartOverview(mSpareParts[(string)k].Source)));

        JObject SparePartOverview(JObject sparePart)
        {
            var overview = (JObject)sparePart["sparePartOverview"].DeepClone();
            overview["image"] = overview["image"] == null ? null : Image((string)overview["image"], 0);
            foreach (var row in overview.SelectTokens("sparePartArticles.sparePartArticlesList[*]").Cast<JObject>())
            {
                row.Remove("ean");
            }
            return overview;
        }

        JObject FullSparePart(JObject sparePart) => new JObject
        {
            ["sparePartOverview"] = SparePartOverview(sparePart),
            ["additionalInformation"] = sparePart["additionalInformation"]?.DeepClone() ?? new JArray(),
            ["characteristics"] = sparePart["characteristics"]?.DeepClone() ?? new JObject { ["list"] = new JArray() },
            ["mainArticles"] = sparePart["mainArticles"]?.DeepClone() ?? new JObject { ["list"] = new JArray() },
            ["relatedSpareParts"] = new JObject { ["list"] = SparePartOverviews(sparePart["relatedSpareParts"]) },
            ["categories"] = new JArray((sparePart["categories"] ?? new JArray()).Select(id => (string)id).Where(mCategories.ContainsKey)
                .Select(id => new JObject { ["key"] = id, ["name"] = mCategories[id]["name"] }))
        };

        #endregion

        #region /catalog-svc routes and files

        /// <summary>
        /// GET {loc}/products/{key}/datasheet.pdf, {loc}/spare-parts/{key}/datasheet.pdf and
        /// pages/{name}.html.
        /// </summary>
        Reply RouteCatalogServices(Request request)
        {
            var s = request.Segments;
            if (request.Is("GET", 3) && s[1] == "pages" && s[2].EndsWith(".html"))
            {
                var name = s[2].Substring(0, s[2].Length - 5);
                var title = (string)mSettings["pages"][name];
                if (title == null)
                {
                    return NotFound("Page", name);
                }
                var html = new StringBuilder($"<!DOCTYPE html><html><head><title>{title}</title></head><body><h1>{title}</h1><dl>");
                foreach (var parameter in request.Query)
                {
                    html.Append($"<dt>{System.Net.WebUtility.HtmlEncode(parameter.Key)}</dt><dd>{System.Net.WebUtility.HtmlEncode(parameter.Value)}</dd>");
                }
                html.Append("</dl></body></html>");
                return new Reply { Body = Encoding.UTF8.GetBytes(html.ToString()), ContentType = "text/html; charset=utf-8" };
            }
            if (!request.Is("GET", 5) || s[4] != "datasheet.pdf")
            {
                return Error(404, "No such route");
            }
            var key = s[3];
            if (s[2] == "products" && mProducts.TryGetValue(key, out var product))
            {
                var p = product.Source;
                return Pdf($"Data sheet {p["name"]}", new[] { $"Product number: {p["productId"]}", $"Market: {s[1]}" }
                    .Concat(p.SelectTokens("technicalDataList.list[*]").Select(t => $"{t["name"]}: {t["value"]}"))
                    .Concat(product.Articles.Select(a => $"Article {a}")));
            }
            if (s[2] == "spare-parts" && mSpareParts.TryGetValue(key, out var sparePart))
            {
                var o = sparePart.Source["sparePartOverview"];
                return Pdf($"Data sheet {o["name"]}", new[] { $"Spare part number: {o["productId"]}", $"Market: {s[1]}" }
                    .Concat(o.SelectTokens("sparePartArticles.sparePartArticlesList[*]").Select(r => $"{r["position"]}  {r["key"]}  {r["name"]}")));
            }
            return NotFound("Data sheet", s[2] + "/" + key);
        }

        /// <summary>
        /// GET &lt;prefix&gt;/files/{name}: the PNG files of Data/files, and the PDF documents the
        /// catalog names (generated with the document's title).
        /// </summary>
        Reply ServeFile(string name)
        {
            if (mPdfTitles.TryGetValue(name, out var title))
            {
                return Pdf(title, new[] { $"File: {name}" });
            }
            var path = Path.Combine(mDataDirectory, "files", name);
            if (name.IndexOfAny(new[] { '/', '\\' }) >= 0 || name.StartsWith(".") || !File.Exists(path))
            {
                return NotFound("File", name);
            }
            return new Reply { Body = File.ReadAllBytes(path), ContentType = name.EndsWith(".png") ? "image/png" : "application/octet-stream" };
        }

        /// <summary>
        /// A one-page PDF 1.4 with a title and lines of text (Helvetica).
        /// </summary>
        static Reply Pdf(string title, IEnumerable<string> lines)
        {
            static string Escape(string text) => new string(text.Select(c => c > 255 ? '?' : c).ToArray())
                .Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            var content = new StringBuilder($"BT /F1 16 Tf 50 790 Td ({Escape(title)}) Tj /F1 11 Tf");
            foreach (var line in lines)
            {
                content.Append($" 0 -18 Td ({Escape(line)}) Tj");
            }
            content.Append(" ET");
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                $"<< /Length {content.Length} >>\nstream\n{content}\nendstream"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            var xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets)
            {
                pdf.Append($"{offset:D10} 00000 n \n");
            }
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return new Reply { Body = Encoding.Latin1.GetBytes(pdf.ToString()), ContentType = "application/pdf" };
        }

        #endregion
    }
}
