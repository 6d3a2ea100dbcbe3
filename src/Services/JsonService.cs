/*
 * Wraps System.Text.Json so callers get a fallback value instead of an exception. Serialization
 * uses default options, while every deserializer matches property names case-insensitively and
 * returns an empty collection or default on bad input.
 */
using System.Text.Json;

namespace telbevo.Services;

public class JsonService : IJsonService
{
    private readonly JsonSerializerOptions _serializerOptions;
    private readonly int ARRAY_EmptyMinLength = 2;//Suppose is empty there will 2 brackets () inside the strong e.g. []

    public JsonService()
    {
        _serializerOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        };
    }

    /// <summary>
    /// Failures return defaultValue, which is an empty string unless one is given.
    /// </summary>
    public string TrySerializeModel<T>(T model, string defaultValue = "")
    {
        try
        {
            return JsonSerializer.Serialize(model);
        }
        catch
        {
            return defaultValue;
        }
    }

    public T[] TryDeserializeArray<T>(string model)
    {
        T[] array = Array.Empty<T>();

        // Text of two characters or fewer, such as "[]", is returned as empty without parsing; a
        // null string throws on Length.
        if (model.Length > ARRAY_EmptyMinLength)
        {
            try
            {
                array = JsonSerializer.Deserialize<T[]>(model, _serializerOptions) ?? Array.Empty<T>();
            }
            catch
            {
            }
        }

        return array;
    }

    public List<T> TryDeserializeList<T>(string model)
    {
        List<T> list = new List<T>();

        if (model.Length > ARRAY_EmptyMinLength)
        {
            try
            {
                list = JsonSerializer.Deserialize<List<T>>(model, _serializerOptions) ?? new List<T>();
            }
            catch
            {
            }
        }

        return list;
    }

    /// <summary>
    /// Null or empty text and any parse failure both return default(T), so callers cannot tell them
    /// apart.
    /// </summary>
    public T? TryDeserializeModel<T>(string model)
    {
        T? tmodel;

        tmodel = default(T);

        if (!string.IsNullOrEmpty(model))
        {
            try
            {
                tmodel = JsonSerializer.Deserialize<T>(model, _serializerOptions);
            }
            catch
            {
            }
        }

        return tmodel;
    }
}
