/*
 * A plate whose every well holds a list of six boolean optical-path flags, so each well and path
 * can be selected separately. The constructor builds the default 12 by 8 layout through
 * GenerateDefault. Selection is read or changed per well and path, or all at once through the
 * change delegates of OpticalPathList.
 */
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;

namespace Agilent.AriaMx.ModelNew.Generic.Plate
{
    public class DeepPlateSelectionModel : Plate<OpticalPathList<bool>>
    {
        public DeepPlateSelectionModel()
        {
            InitializeDefault();
        }

        #region IDefaultsIniitializable implementation 
        public static readonly GenerateAction<OpticalPathList<bool>> GenerateDefault =
            () =>
            {
                int optPathCount = OpticalPathList<bool>.APP_DEFAULT_PLATE_OPTICAL_PATH_COUNT;

                OpticalPathList<bool> optPathSelList = new OpticalPathList<bool>();
                optPathSelList.InitializeDefault(() => false);
                optPathSelList.SetElementCount(optPathCount);  // set selected optical path(s) for each well
                return optPathSelList;
            }
        ;

        public void InitializeDefault()
        {
            // Reads the static defaults, 12 and 8, before initializing; the generator is handed
            // over first and the dimensions are applied afterwards.
            int width = DefaultPlateWidth;
            int height = DefaultPlateHeight;

            InitializeDefault(GenerateDefault);
            this.SetWidth(width);
            this.SetHeight(height);
        }
        #endregion IDefaultsIniitializable implementation 


        #region operation methods 

        /// <summary>
        /// wellIndex is the flat well index, and opticalPathIndex picks one of that well's paths, 0
        /// to 5 in the default layout.
        /// </summary>
        public bool IsSelected(int wellIndex, int opticalPathIndex)
        {
            return this[wellIndex][opticalPathIndex];
        }

        public void SelectAll()
        {
            ChangeAll(OpticalPathList<bool>.ChangeListElementsToTrue);
        }

        public void DeselectAll()
        {
            ChangeAll(OpticalPathList<bool>.ChangeListElementsToFalse);
        }

        #endregion operation methods 
    }
}
