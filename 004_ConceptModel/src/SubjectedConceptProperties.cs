/*
 * Maps each subject name to the value properties, or the element properties, that carry that
 * subject.
 */
using System.Collections.Generic;
using Concept.Utils;

namespace Concept.Model
{
    public class SubjectedConceptProperties : Dictionary<string, IEnumerable<BaseConceptPropertyValueInfo>>
    {
    }

    public class SubjectedConceptElements : Dictionary<string, IEnumerable<BaseConceptPropertyObjectInfo>>
    {
    }

}
