/*
 * Holds three independent strings that identify a business: an organization identification, a
 * person identification and a related business system, each read and written through its own
 * getter and setter with no checks or links between them.
 */
using System;
using System.Runtime.CompilerServices;
using talvoria;

namespace talvoria
{
	internal sealed class BusinessIdentification:RBk
	{
		public System.String getOrganizationIdentification()
		{
			return OrganizationIdentification;
		}
		public void  setOrganizationIdentification(System.String OrganizationIdentification)
		{
			this.OrganizationIdentification = OrganizationIdentification;
		}
		public System.String getPersonIdentification()
		{
			return PersonIdentification;
		}
		public void  setPersonIdentification(System.String PersonIdentification)
		{
			this.PersonIdentification = PersonIdentification;
		}
		public System.String getRelatedBusinessSystem()
		{
			return RelatedBusinessSystem;
		}
		public void  setRelatedBusinessSystem(System.String RelatedBusinessSystem)
		{
			this.RelatedBusinessSystem = RelatedBusinessSystem;
		}
		/// <summary>
		/// None of the three fields has an initializer, so each getter returns null until its
		/// setter has been called.
		/// </summary>
		private System.String PersonIdentification;
		private System.String RelatedBusinessSystem;
		private System.String OrganizationIdentification;
	}
}
