// Stand-in for Revit's API (RevitAPI.dll): element collectors and filters that really filter the
// stand-in document's elements.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public class FilteredElementCollector : IEnumerable<Element>
	{
		private IEnumerable<Element> elements;

		/// <summary>
		/// Takes a copy of the elements at construction, and can be enumerated with no filter
		/// applied, unlike Revit, which throws when an unfiltered collector is enumerated.
		/// </summary>
		public FilteredElementCollector(Document document)
		{
			elements = document.Elements.ToList();
		}

		public FilteredElementCollector WhereElementIsNotElementType() => Keep(element => !(element is ElementType));
		public FilteredElementCollector OfCategory(BuiltInCategory category) => Keep(element => element.Category?.Id == new ElementId(category));
		public FilteredElementCollector OfClass(Type type) => Keep(type.IsInstanceOfType);
		public FilteredElementCollector WherePasses(ElementFilter filter) => Keep(filter.Passes);
		public FilteredElementCollector Excluding(ICollection<ElementId> idsToExclude) => Keep(element => !idsToExclude.Contains(element.Id));
		public IList<Element> ToElements() => elements.ToList();
		public ICollection<ElementId> ToElementIds() => elements.Select(element => element.Id).ToList();
		public IEnumerator<Element> GetEnumerator() => elements.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		private FilteredElementCollector Keep(Func<Element, bool> test)
		{
			elements = elements.Where(test).ToList();
			return this;
		}
	}

	public abstract class ElementFilter
	{
		internal abstract bool Passes(Element element);
	}

	public class LogicalOrFilter : ElementFilter
	{
		private readonly IList<ElementFilter> filters;

		public LogicalOrFilter(IList<ElementFilter> filters)
		{
			this.filters = filters;
		}

		internal override bool Passes(Element element) => filters.Any(filter => filter.Passes(element));
	}

	public class ElementParameterFilter : ElementFilter
	{
		private readonly FilterRule rule;

		public ElementParameterFilter(FilterRule rule)
		{
			this.rule = rule;
		}

		internal override bool Passes(Element element) => rule.Passes(element);
	}

	/// <summary>
	/// Names a built-in parameter by its id, the enum value cast to int.
	/// </summary>
	public class ParameterValueProvider
	{
		public ParameterValueProvider(ElementId parameter)
		{
			Parameter = (BuiltInParameter)parameter.IntegerValue;
		}

		internal BuiltInParameter Parameter { get; }
	}

	public abstract class FilterNumericRuleEvaluator
	{
		internal abstract bool Evaluate(int value, int ruleValue);
	}

	public class FilterNumericEquals : FilterNumericRuleEvaluator
	{
		internal override bool Evaluate(int value, int ruleValue) => value == ruleValue;
	}

	public abstract class FilterRule
	{
		internal abstract bool Passes(Element element);
	}

	public class FilterElementIdRule : FilterRule
	{
		private readonly ParameterValueProvider provider;
		private readonly FilterNumericRuleEvaluator evaluator;
		private readonly ElementId ruleValue;

		public FilterElementIdRule(ParameterValueProvider valueProvider, FilterNumericRuleEvaluator evaluator, ElementId ruleValue)
		{
			provider = valueProvider;
			this.evaluator = evaluator;
			this.ruleValue = ruleValue;
		}

		internal override bool Passes(Element element)
		{
			Parameter parameter = element.get_Parameter(provider.Parameter);
			return parameter != null && parameter.StorageType == StorageType.ElementId
				&& evaluator.Evaluate(parameter.AsElementId().IntegerValue, ruleValue.IntegerValue);
		}
	}
}
