namespace Agilent.AriaMx.Model.Analysis
{
    /// <summary>
    /// These are all the AnalysisTerm that are being used in the application currently 
    /// some also involvles dynamically generated plots like R difference plots etc..
    /// </summary>

    //{0} - cycle
    //{1} - last fluorescence cycle
    //{2} - first fluorescence cycle
    //{3} - pre-fluorescence cycles
    //{4} - post-fluorescence cycles

    public enum AnalysisTerm
    {
        ///// Cached Raw Fluorescence
         R = 0,																	// cycle {0}
        /// <summary>
        /// The explicit numbers 0 to 8 fix the values of the first terms. The later members number
        /// on from 8, so inserting a member changes the numbers of every member after it.
        /// </summary>
        dR = 1,																	// cycle {0}

        ///// Baseline Adjusted Raw Fluorescence
         Rn = 2,																// cycle {0}
         dRn = 3,																// cycle {0}

        ///// Cached Raw Fluorescence at last fluorescence cycle
         RLastFluoroscence = 4,						// last fluorescence cycle {1}	
         dRLastFluoroscence = 5,									// last fluorescence cycle {1}

        ///// Baseline Adjusted at last fluorescence cycle
         RnLastFluoroscence = 6,					// last fluorescence cycle {1}	
         dRnLastFluoroscence = 7,						// last fluorescence cycle {1}

        /// <summary>
        /// R-1 at Last Cycle / R-1 At First Fluorescence
        /// </summary>
         RLastByRFirstFluoroscence = 8,					// last fluorescence cycle {1}, first fluorescence cycle {2}

        // Median 0 adjusted cycles <PRE or baseline> 
         RPre, // <pre-fluorescence cycles {3}>

        // Median 0 adjusted cycles <POST> 
         RPost, // <post-fluorescence cycles {4}>

        // N pre cycles <PRE or baseline>
         RnPre, // <pre-fluorescence cycles {3}>

        // N post cycles at last cycle <POST>
         RnPost, // <post-fluorescence cycles {4}>
				            
        // Median 0 adjusted cycles <PRE or baseline> at last cycle 
         RPostMinusRPre, // <post-fluorescence cycles {4}>, <pre-fluorescence cycles {3}>
         /// <summary>
         /// The comments on each member name the cycle placeholders that the term uses, with {0} to
         /// {4} as listed above the enum.
         /// </summary>
         RnPostMinusRnPre, // <post-fluorescence cycles {4}>, <pre-fluorescence cycles {3}>
				
        // Median 0 adjusted cycles <POST> / Median 0 adjusted cycles <PRE or baseline> at last cycle
         RPostByRPre, // <post-fluorescence cycles {4}>, <pre-fluorescence cycles {3}>

        // -R
         MinusR,

        // -Rn
         MinusRn,
        // Terms of the analysis results (part 023): a multiplex term and the scatter plot terms
         R268,
         EndpointRFU,
         BackgroundRFU,
         EndpointNormRFU,
         BackgroundNormRFU,
         BackgroundSubtractedRFU,
         BackgroundSubtractedNormalizedRFU,
         BackgroundNormalizedRFU,
         NrcnPlusScatterPoint,
         NrcnMinusScatterPoint,
         DrcnPlusScatterPoint,
         DrcnMinusScatterPoint,
         RatioOfRatiosScatterPoint,
         Raw,
         ChangePoint,
         ComparativeCT,
         Normalized,
         Regulatory,
         RegulatoryNormalized,
        Unknown
    }
}
