/*
 * Tracks whether a major screen runs as a wizard and which minor step is active; a new instance
 * starts in wizard mode on step 0.
 */
namespace Agilent.AriaMx.ModelNew
{
    public abstract class MajorScreenModel : IMajorScreenModel
    {
        private bool isWizard; 
        private int activeMinorStep;

        public MajorScreenModel()
        {
            this.isWizard = true;
            this.activeMinorStep = 0;
        }
        public bool IsWizard
        {
            get { return this.isWizard; }
            set { this.isWizard = value; }
        }
        public int ActiveMinorStep 
        {
            get { return this.activeMinorStep; }
            set { this.activeMinorStep = value; }
        }
        /// <summary>
        /// True only while the active step is 0, the constructor's starting value.
        /// </summary>
        public bool IsHome
        {
            get { return this.activeMinorStep == 0; }
        }
    }
}
