/*
 * Validator whose check always yields the fixed boolean passed to its constructor.
 */
namespace Intel.DigitalFenceService
{
    class BooleanValidator:Validator
    {
        /// <summary>
        /// Only the constructor writes this, so every validation call gives the same result.
        /// </summary>
        bool returnValue;
        public BooleanValidator(bool valueToReturn)
        {
            returnValue = valueToReturn;
        }
        protected override bool ProcessValidationImpl()
        {
            return returnValue;
        }
    }
}
