// Stand-in for the Prime31 namespaces that src/ imports without calling anything in them (P31, P31.RestKit, P31.ChallengeSdk, P31RestKit, RestKit, RestKitExtensions, P31Core.Core.Library).
namespace P31
{
}

namespace P31.RestKit
{
}

namespace P31.ChallengeSdk
{
}

namespace P31RestKit
{
}

namespace RestKit
{
}

namespace RestKitExtensions
{
}

namespace P31Core.Core.Library
{
}
