using BoardSharedStructures;

namespace BoardClientLibrary.DataStructures
{
    /// <summary>An entity as the selection lists it, with how many of its elements are active.</summary>
    public class EntityToDisplay
    {
        public EntityToDisplay(Entity entity)
        {
            Entity = entity;
        }

        public Entity Entity { get; private set; }

        public int Idx
        {
            get { return Entity.Idx; }
        }

        public string Extended
        {
            get { return Entity.Extended; }
        }

        public int ElementStatusIsActiveCount { get; set; }
    }
}
