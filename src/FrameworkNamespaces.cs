// The framework's namespaces that scripts import; none of the framework types the scripts use lives in them.

namespace Standard
{
}

namespace UnityExtensions
{
}
