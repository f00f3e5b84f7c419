/*
 * Callback contract that receives a resource key and the date it is destroyed.
 */
using ClientTypes;
using System;

namespace ControlsLibrary.Interfaces
{
    public interface IResourceDestroyListener
    {
        void Destroy(ResourceKey key, DateTime destroyDate);
    }
}
