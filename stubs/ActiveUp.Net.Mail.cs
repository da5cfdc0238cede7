// Stand-in for the ActiveUp.Net.Mail package, which no registry here serves: Utilidades.cs imports
// its namespace and uses none of its members, so the namespace is all that this file declares.
namespace ActiveUp.Net.Mail
{
}
