/*
 * Only writing is supported (CanRead is false). Program adds it to its Newtonsoft.Json settings,
 * so each response, and every ServiceResult or contract struct nested in one, passes through
 * WriteJson.
 */
using System;
using Facility.Core;
using Newtonsoft.Json;
using Torbevex.NotesApi.v1;

namespace Example
{
	/// <summary>
	/// Writes the contract's enum-like record structs as their names, and service results as their
	/// value or their error.
	/// </summary>
	public sealed class ExampleJsonConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			// Unwrapping Nullable<T> lets a NoteKind? property match as well.
			var type = Nullable.GetUnderlyingType(objectType) ?? objectType;
			return typeof(ServiceResult).IsAssignableFrom(type) || (type.IsValueType && type.Namespace == typeof(NoteKind).Namespace);
		}

		public override bool CanRead => false;

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
			throw new NotSupportedException();

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (value is ServiceResult result)
				serializer.Serialize(writer, result.IsFailure ? new { error = result.Error } : value.GetType().GetProperty(nameof(ServiceResult<object>.Value))?.GetValue(value));
			else
				writer.WriteValue(value.ToString());
		}
	}
}
