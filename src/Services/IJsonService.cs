/*
 * JSON helpers: serialization takes a defaultValue that defaults to empty, and deserializers
 * return arrays, lists or single models.
 */
using System.Collections.Generic;

namespace telbevo.Services
{
    public interface IJsonService
    {
        string TrySerializeModel<T>(T model, string defaultValue = "");
        T[] TryDeserializeArray<T>(string model);
        List<T> TryDeserializeList<T>(string model);
        T TryDeserializeModel<T>(string model);
    }
}
