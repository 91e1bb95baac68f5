/*
 * Groups model components into batches keyed by model and material indices, rebuilt on each Sort
 * call. Normal components go into lists in NormalModels; instanced components go into
 * WrappedVertexBuffer objects in InstancedModelBuffers. m_NormalIndices and m_InstanceIndices hold
 * each group's key at the same position, and IndexOf on them finds a component's group. Groups
 * persist between calls: they are emptied, refilled, dropped if still empty, and finally sorted
 * with the comparers.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace TalneTix.GameFramework
{
    public class ModelSortManager
    {
        public List<List<ModelComponent>> NormalModels;
        public List<WrappedVertexBuffer> InstancedModelBuffers;

        WrappedBufferComparer m_BufferComparer;
        ModelAndMaterialComparer m_IndexComparer;
        List<ModelAndMaterial> m_InstanceIndices;
        ModelListComparer m_ModelListComparer;
        List<ModelAndMaterial> m_NormalIndices;
        GameObject m_RootObject;

        public ModelSortManager(GameObject rootObject)
        {
            m_RootObject = rootObject;
            NormalModels = new List<List<ModelComponent>>();
            InstancedModelBuffers = new List<WrappedVertexBuffer>();
            m_InstanceIndices = new List<ModelAndMaterial>();
            m_NormalIndices = new List<ModelAndMaterial>();
            m_IndexComparer = new ModelAndMaterialComparer();
            m_ModelListComparer = new ModelListComparer();
            m_BufferComparer = new WrappedBufferComparer();
        }

        public void Sort(List<FrameworkComponent> instancedModels, List<FrameworkComponent> normalModels)
        {
            // Existing groups are cleared but kept, so a key seen on the previous call reuses its
            // list or buffer.
            for (int ii = 0; ii < NormalModels.Count; ii++)
            {
                NormalModels[ii].Clear();
            }
            for (int ii = 0; ii < InstancedModelBuffers.Count; ii++)
            {
                InstancedModelBuffers[ii].Clear();
            }
            for (int ii = 0; ii < normalModels.Count; ii++)
            {
                ModelComponent model = (ModelComponent)normalModels[ii];
                Model newModel = model.Model;
                Material material = model.Material;
                // Add a model tag to the model.
                if (newModel.Tag == null)
                {
                    // A model is tagged once with a ModelTag whose Index becomes the model half of
                    // the key.
                    newModel.Tag = new ModelTag(newModel);
                }
                else if (newModel.Tag is ModelAnimationData)
                {
                    // Animation data stored in the Tag is moved into the new ModelTag so it
                    // survives the replacement.
                    ModelTag tag = new ModelTag(newModel);
                    tag.AnimationData = (ModelAnimationData)newModel.Tag;
                    newModel.Tag = tag;
                }
                ModelAndMaterial modelAndMaterial = new ModelAndMaterial(((ModelTag)newModel.Tag).Index, material.Index);
                // The key is also stored on the component.
                model.ModelAndMaterial = modelAndMaterial;

                // IndexOf uses ModelAndMaterial.Equals, so both indices must match. Example:
                // components keyed (0,1), (0,1) and (2,0) give two groups, the first holding two
                // components.
                int indexOfModelMaterial = m_NormalIndices.IndexOf(modelAndMaterial);
                if (indexOfModelMaterial == -1)
                {
                    m_NormalIndices.Add(modelAndMaterial);
                    NormalModels.Add(new List<ModelComponent>());
                    indexOfModelMaterial = NormalModels.Count - 1;
                }
                NormalModels[indexOfModelMaterial].Add(model);
            }

            for (int ii = 0; ii < instancedModels.Count; ii++)
            {
                InstancedModelComponent model = (InstancedModelComponent)instancedModels[ii];
                Model newModel = model.Model;
                Material material = model.Material;
                // Add a model tag to the model.
                if (newModel.Tag == null)
                {
                    newModel.Tag = new ModelTag(newModel);
                }

                ModelAndMaterial modelAndMaterial = new ModelAndMaterial(((ModelTag)newModel.Tag).Index, material.Index);

                int indexOfModelMaterial = m_InstanceIndices.IndexOf(modelAndMaterial);
                if (indexOfModelMaterial == -1)
                {
                    m_InstanceIndices.Add(modelAndMaterial);
                    // A new buffer is built for the first instanced component of each key.
                    InstancedModelBuffers.Add(new WrappedVertexBuffer(m_RootObject.Game, newModel, material, modelAndMaterial));
                    indexOfModelMaterial = InstancedModelBuffers.Count - 1;
                }
                InstancedModelBuffers[indexOfModelMaterial].Add(model);
            }

            // Removing from the end keeps earlier positions valid, and the same position is
            // dropped from the key list so keys stay aligned with groups. Example: if the next
            // call has only (2,0), group (0,1) stays empty and is removed here.
            for (int ii = NormalModels.Count - 1; ii >= 0; ii--)
            {
                if (NormalModels[ii].Count == 0)
                {
                    NormalModels.RemoveAt(ii);
                    m_NormalIndices.RemoveAt(ii);
                }
            }

            for (int ii = InstancedModelBuffers.Count - 1; ii >= 0; ii--)
            {
                if (InstancedModelBuffers[ii].Count == 0)
                {
                    InstancedModelBuffers.RemoveAt(ii);
                    m_InstanceIndices.RemoveAt(ii);
                }
            }

            // Sort the models and lists to minimize setting diffs.
            m_NormalIndices.Sort(m_IndexComparer);
            NormalModels.Sort(m_ModelListComparer);
            m_InstanceIndices.Sort(m_IndexComparer);
            // Buffers are ordered by ModelAndMaterial.Compare on each buffer's key through
            // WrappedBufferComparer.
            InstancedModelBuffers.Sort(m_BufferComparer);
        }
    }
}
