// Replacement for JsonFx: only the namespace JsonFx.Json that ExtraObb names in a using; nothing of it is called.
namespace JsonFx.Json
{
}
