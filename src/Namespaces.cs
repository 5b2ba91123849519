// Namespaces that the first commit's files import but that hold none of the types those files use.
namespace BoardProcedures { }
