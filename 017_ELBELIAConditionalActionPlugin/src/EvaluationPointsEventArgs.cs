/*
 * Carries the evaluation point list that FetchEvaluationPoints handlers may edit, or replace
 * outright through the setter.
 */
using System;
using System.Collections.Generic;

namespace ELBELIA.ConditionalActionPlugin
{
    public class EvaluationPointsEventArgs : EventArgs
    {
        public EvaluationPointsEventArgs(List<EvaluationPoint> evaluationPoints)
        {
            EvaluationPoints = evaluationPoints;
        }

        public List<EvaluationPoint> EvaluationPoints { get; set; } 
    }
}
