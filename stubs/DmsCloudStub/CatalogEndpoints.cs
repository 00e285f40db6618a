// Stand-in server: the catalog paths, over the small tables in catalog.json beside it.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace DmsCloudStub
{
    public static class CatalogEndpoints
    {
        public static void MapCatalog(this WebApplication app)
        {
            var tables = JsonNode.Parse(File.ReadAllText(Path.Combine(app.Environment.ContentRootPath, "catalog.json")),
                documentOptions: new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }).AsObject();

            app.MapGet("/api/catalog/{entity}/feed", (string entity, int pageNumber, int pageSize, string sortBy, string sortOrder, DateTimeOffset? updatedAfter) =>
                tables[entity] is JsonArray rows
                    ? Results.Ok(Page(rows.Where(r => updatedAfter == null || r["updatedAt"].GetValue<DateTimeOffset>() > updatedAfter), pageNumber, pageSize, sortBy, sortOrder))
                    : Results.NotFound());

            app.MapGet("/api/catalog/{entity}/feed/{id:guid}", (string entity, Guid id) =>
                JobEndpoints.Found((tables[entity] as JsonArray)?.FirstOrDefault(r => r["id"].GetValue<Guid>() == id)));

            app.MapGet("/api/catalog/tables", (int pageNumber, int pageSize, string sortBy, string sortOrder, string searchTerm) =>
                Page(tables.Where(t => string.IsNullOrEmpty(searchTerm) || t.Key.Contains(searchTerm, StringComparison.OrdinalIgnoreCase))
                    .Select(t => new JsonObject { ["name"] = t.Key, ["rowCount"] = t.Value.AsArray().Count }), pageNumber, pageSize, sortBy, sortOrder));
        }

        /// <summary>
        /// Sorts by the field sortBy (numbers as numbers), asc or desc, and gives page pageNumber,
        /// counted from 1, of pageSize rows.
        /// </summary>
        private static object Page(IEnumerable<JsonNode> rows, int pageNumber, int pageSize, string sortBy, string sortOrder)
        {
            var all = rows.ToList();
            if (!string.IsNullOrEmpty(sortBy))
            {
                Func<JsonNode, object> key = r => r[sortBy] is JsonValue v && v.TryGetValue<double>(out var number) ? number : r[sortBy]?.ToString();
                all = (string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase) ? all.OrderByDescending(key) : all.OrderBy(key)).ToList();
            }

            return new { items = all.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList(), totalCount = all.Count, pageNumber, pageSize };
        }
    }
}
