/*
 * Declares a plain class whose only member is an empty public constructor.
 */
using UnityEngine;

namespace TaldeNor.CodeTemplates
{
    public class TemplateClass
    {
		public TemplateClass ()
		{
		}
    }
}
