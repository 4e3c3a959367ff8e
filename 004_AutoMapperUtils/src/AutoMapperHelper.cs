/*
 * Caps how deeply AutoMapper recurses into nested objects for a given mapping expression, using a
 * fixed limit.
 */
namespace AutoMapperUtils
{
    public static class AutoMapperHelper
    {
        #region CONSTS

        private const int maxDepth = 32;

        #endregion //CONSTS

        #region METHODS

        public static void SetMaxDepth(AutoMapper.TypeMap typeMap, AutoMapper.IMappingExpression expression)
        {
            // Past 32 nesting levels, AutoMapper stops mapping deeper members, which bounds
            // recursion on self-referencing object graphs.
            expression.MaxDepth(maxDepth);
        }

        #endregion //METHODS
    }
}
