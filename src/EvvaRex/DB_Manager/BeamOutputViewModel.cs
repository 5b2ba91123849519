/*
 * Wraps a BeamOutput for binding, showing its output type as text and holding a selectable cube
 * whose index is written back into the model.
 */
using BoardSharedStructures;
using GalaSoft.MvvmLight;
using BoardSilverlightSharedStructures;

namespace EvvaRex.DB_Manager
{
    public class BeamOutputViewModel : ViewModelBase
    {
        public BeamOutput Model { get; private set; }

        public string OutputType { get { return Model.OutputType.GetDescription(); } }

        private Cube _cube;
        public Cube Cube
        {
            get { return _cube; }
            set
            {
                _cube = value;
                // Clearing the cube leaves the stored index unchanged; the scenario drops such
                // outputs by checking Cube for null.
                if (value != null)
                    Model.OutputCubeIdx = value.Idx;
                RaisePropertyChanged(() => Cube);
            }
        }

        public BeamOutputViewModel(BeamOutput model, Cube cube)
        {
            Model = model;
            _cube = cube;
        }
    }
}
