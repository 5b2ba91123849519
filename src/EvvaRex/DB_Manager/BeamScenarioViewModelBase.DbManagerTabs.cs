namespace EvvaRex.DB_Manager
{
    public abstract partial class BeamScenarioViewModelBase
    {
        /// <summary>Removes the block from the scenario and from its layout.</summary>
        private void DeleteThisBeamBlock(BeamBlockViewModel beamBlock)
        {
            if (beamBlock == null)
                return;
            BeamBlocks.Remove(beamBlock);
            if (beamBlock.Block != null)
                CoreLayout.Blocks.Remove(beamBlock.Block.ID);
        }
    }
}
