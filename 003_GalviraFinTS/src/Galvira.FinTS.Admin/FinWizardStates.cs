using Galvira.FinTS;

namespace Galvira.FinTS.Admin
{
} // namespace Galvira.FinTS.Admin
