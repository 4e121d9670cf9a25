using System.Collections.Generic;
using System.Linq;

namespace CarabiServerAPI.SystemTasks.AdminTasks
{
    /// <summary>
    /// Список проектов: курсор result
    /// </summary>
    public class ProjectListTask : ServerTask
    {
        public ProjectListTask(QueryTaskListener listener) : base("PROJECT_LIST", null, listener) { }
    }

    /// <summary>
    /// Все запросы каталога: QUERY_LIST_FULL = {"Queries": [...]}
    /// </summary>
    public class QueryListFull : ServerTask
    {
        public QueryListFull(QueryTaskListener listener) : base("QUERY_LIST_FULL", null, listener) { }
    }

    /// <summary>
    /// Дерево категорий: category = {"Categories": [...]}
    /// </summary>
    public class QueryCategoryTask : ServerTask
    {
        public QueryCategoryTask(QueryTaskListener listener) : base("CATEGORY_LIST", null, listener) { }
    }

    /// <summary>
    /// Новая категория (parentId = -1 - верхний уровень): category_id
    /// </summary>
    public class AdminSetCategory : ServerTask
    {
        public AdminSetCategory(int parentId, string name, QueryTaskListener listener)
            : base("SET_CATEGORY", new { parent_id = parentId, name }, listener) { }
    }

    /// <summary>
    /// Запрос каталога по имени: QUERY = {"Query": {...}}
    /// </summary>
    public class AdminGetQuery : ServerTask
    {
        public AdminGetQuery(string queryName, QueryTaskListener listener)
            : base("GET_QUERY", new { name = queryName }, listener) { }
    }

    /// <summary>
    /// Сохранение запроса (queryId 0 или -1 - новый): query_id
    /// </summary>
    public class AdminSetQuery : ServerTask
    {
        public AdminSetQuery(int queryId, int categoryId, string queryName, string queryDescr, string querySQL,
                             List<EditorQueryParam> queryParams, QueryTaskListener listener)
            : base("SET_QUERY", new
            {
                query_id = queryId,
                category_id = categoryId,
                query_name = queryName,
                query_descr = queryDescr,
                query_text = querySQL,
                query_params = queryParams.Select(p => new { name = p.ParamName, type = p.ParamType, isInOrOut = p.ParamDir })
            }, listener) { }
    }

    /// <summary>
    /// Выгрузка каталога: тело ответа {"Data": [категории с запросами и подкатегориями]}
    /// </summary>
    public class AdminGetQueryStructure : ServerTask
    {
        public AdminGetQueryStructure(TaskListener listener) : base("GET_QUERY_STRUCTURE", null, listener) { }
    }

    /// <summary>
    /// Загрузка каталога: заменяет все категории и запросы
    /// </summary>
    public class AdminSetQueryStructure : ServerTask
    {
        public AdminSetQueryStructure(string structure, TaskListener listener)
            : base("SET_QUERY_STRUCTURE", new { structure }, listener) { }
    }
}

namespace CarabiServerAPI.SystemTasks.AdminTasks.Products
{
    /// <summary>
    /// Версии продуктов: курсор result
    /// </summary>
    public class ProductListTask : ServerTask
    {
        public ProductListTask(QueryTaskListener listener) : base("PRODUCT_LIST", null, listener) { }
    }

    /// <summary>
    /// Сохранение версии продукта (productVersionId 0 или -1 - новая)
    /// </summary>
    public class SetProductTask : ServerTask
    {
        public SetProductTask(long productVersionId, int productId, string versionNumber, string singularity,
                              string downloadUrl, TaskListener listener)
            : base("SET_PRODUCT", new
            {
                product_version_id = productVersionId,
                product_id = productId,
                version_number = versionNumber,
                singularity,
                download_url = downloadUrl
            }, listener) { }
    }

    public class DeleteProductTask : ServerTask
    {
        public DeleteProductTask(long productVersionId, TaskListener listener)
            : base("DELETE_PRODUCT", new { product_version_id = productVersionId }, listener) { }
    }
}
