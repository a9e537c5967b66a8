/*
 * Holds the values other code reads as App.Settings: sizes and proportions for the genetic search,
 * filters on test results, the date-range switches used by MarketCalendar, mail and nightly-update
 * options, and the per-stock allocation. Each property wraps one private field with no checks. The
 * Serializable attribute lets the binary formatter write the whole object.
 */
using System;
using System.Collections;
using System.Runtime.Serialization.Formatters.Binary;

namespace MarketUpdater
{
	[Serializable]
	public class OptimizationSettings
	{
		public uint NumberOfGenerations
		{
			get { return m_numberOfGenerations; }
			set { m_numberOfGenerations = value; }
		}
		public uint SizeOfGeneration
		{
			get { return m_sizeOfGeneration; }
			set { m_sizeOfGeneration = value; }
		}
		public uint ComplexityOfNewGenerations
		{
			get { return m_complexityOfNewGenerations; }
			set { m_complexityOfNewGenerations = value; }
		}
		/// <summary>
		/// StrategyFolder uses PercentElite and PercentMutate as fractions of the generation size,
		/// so 0.25 of 20 strategies gives 5 elites after truncation; if their sum is above 1,
		/// elites plus mutations exceed the array built for the new generation.
		/// </summary>
		public double PercentElite
		{
			get { return m_percentElite; }
			set { m_percentElite = value; }
		}
		/// <summary>
		/// TestActionImprovedStrategy also uses PercentMutate as the chance, for each new
		/// candidate, of mutating an existing folder strategy instead of making a fresh one.
		/// </summary>
		public double PercentMutate
		{
			get { return m_percentMutate; }
			set { m_percentMutate = value; }
		}
		public double PercentCrossover
		{
			get { return m_percentCrossover; }
			set { m_percentCrossover = value; }
		}
		public double PercentEvolvable
		{
			get { return m_percentEvolvable; }
			set { m_percentEvolvable = value; }
		}
		/// <summary>
		/// MinimumPercentUsable is divided by 100 before it is compared with the annualized profit,
		/// so 5 means a 0.05 threshold; MinimumAnnualTrades is compared as it stands.
		/// </summary>
		public double MinimumPercentUsable
		{
			get { return m_minimumPercentUsable; }
			set { m_minimumPercentUsable = value; }
		}
		public uint NumberInitialTrials
		{
			get { return m_numberInitialTrials; }
			set { m_numberInitialTrials = value; }
		}
		public uint NumberFinalTrials
		{
			get { return m_numberFinalTrials; }
			set { m_numberFinalTrials = value; }
		}
		public double MinimumSharePrice
		{
			get { return m_minimumSharePrice; }
			set { m_minimumSharePrice = value; }
		}
		public double MinimumAnnualTrades
		{
			get { return m_minimumAnnualTrades; }
			set { m_minimumAnnualTrades = value; }
		}
		/// <summary>
		/// When MaximumStartDate is true, FixedStartDate is ignored and the calendar starts at the
		/// first history date; MaximumEndDate and FixedEndDate work the same way for the end.
		/// </summary>
		public bool MaximumStartDate
		{
			get { return m_maximumStartDate; }
			set { m_maximumStartDate = value; }
		}
		public DateTime FixedStartDate
		{
			get { return m_fixedStartDate; }
			set { m_fixedStartDate = value; }
		}
		public bool MaximumEndDate
		{
			get { return m_maximumEndDate; }
			set { m_maximumEndDate = value; }
		}
		public DateTime FixedEndDate
		{
			get { return m_fixedEndDate; }
			set { m_fixedEndDate = value; }
		}
		public string SmtpServer
		{
			get { return m_smtpServer; }
			set { m_smtpServer = value; }
		}
		public ArrayList KnownEmails
		{
			get { return m_knownEmails; }
			set { m_knownEmails = value; }
		}
		public bool UpdateNightly
		{
			get { return m_updateNightly; }
			set { m_updateNightly = value; }
		}
		public DateTime LastNightlyUpdate
		{
			get { return m_lastNightlyUpdate; }
			set { m_lastNightlyUpdate = value; }
		}
		public double InitialAllocationPerStock
		{
			get { return m_initialAllocationPerStock; }
			set { m_initialAllocationPerStock = value; }
		}

		uint m_numberOfGenerations;
		uint m_sizeOfGeneration;
		uint m_complexityOfNewGenerations;
		double m_percentElite;
		double m_percentMutate;
		double m_percentCrossover;
		double m_percentEvolvable;
		double m_minimumPercentUsable;
		uint m_numberInitialTrials;
		uint m_numberFinalTrials;
		double m_minimumSharePrice;
		double m_minimumAnnualTrades;
		bool m_maximumStartDate;
		DateTime m_fixedStartDate;
		bool m_maximumEndDate;
		DateTime m_fixedEndDate;
		string m_smtpServer;
		ArrayList m_knownEmails;
		bool m_updateNightly;
		DateTime m_lastNightlyUpdate;
		double m_initialAllocationPerStock;
	}
}
