/*
 * Base for test lane phases, holding the lane exam and the axle being tested.
 */
using VelteRa.Common;
using EldaTo.Toolbox;

namespace VelteRa.Exams
{
    public abstract class TestLanePhase : ControlledPhase
    {
        protected TestLaneExam Exam;
        public Axle Axle;

    }
}
