/*
 * Holds the dimension list of one model, loaded from the server by Init. It answers lookups of a
 * dimension by name, of the attribute dimensions tied to a base dimension, and of an attribute's
 * base dimension.
 */
using System.Collections.Generic;
using System.Linq;

using NorvoNor;
using NorvoNor.UiApi;

namespace NorvoNor
{
    public class ModelDimensions : List<ModelApi.Dimension>
    {
        public void Init(string sModel)
        {
            Clear();
            AddRange(ModelApi.getDimensions(NeonGlobals.serverUrl, NeonGlobals.authToken, sModel, false));
        }

        public ModelApi.Dimension GetDimensionInfo(string sDimName)
        {
            // First throws when no dimension has this name, so callers must pass a known name.
            return GetList().First<ModelApi.Dimension>(oDim => oDim.dimension == sDimName);
        }

        public List<ModelApi.Dimension> GetAttributes(string sBaseDimName)
        {
            return GetList().Where<ModelApi.Dimension>(oDim => oDim.attribute && oDim.attributeBaseDimensionName == sBaseDimName).ToList();
        }

        public ModelApi.Dimension GetBaseDimensionInfo(string sAttributeDimName)
        {
            return GetDimensionInfo(GetDimensionInfo(sAttributeDimName).attributeBaseDimensionName);
        }

        private List<ModelApi.Dimension> GetList()
        {
            return this;
        }
    }
}
