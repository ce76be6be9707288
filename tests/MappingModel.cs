using System;
using System.Collections.Generic;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Tool.hbm2ddl;

// The caller's part for the mapping tests: a small domain model of plain classes and an
// NHibernate session factory built for it. The core holds no domain classes of its own.
namespace labM.Tests.MappingModel
{
    public class Patient
    {
        public long PatientId { get; set; }
        public string Name { get; set; }
        public IList<Sample> Samples { get; set; }
    }

    public class Sample
    {
        public long SampleId { get; set; }
        public string Barcode { get; set; }
        public DateTime? Taken { get; set; }
        public Patient Patient { get; set; }
        public IList<Result> Results { get; set; }
    }

    public class Result
    {
        public long ResultId { get; set; }
        public string Code { get; set; }
        public double? Value { get; set; }
        public string Unit { get; set; }
        public Sample Sample { get; set; }
    }

    /// <summary>
    /// Session factory for the model against the PostgreSQL server named by LABM_TEST_PG
    /// (an Npgsql connection string; .ci/run starts a server and sets it).
    /// </summary>
    public static class Database
    {
        public const string Variable = "LABM_TEST_PG";

        private const string Hbm = @"<?xml version='1.0'?>
<hibernate-mapping xmlns='urn:nhibernate-mapping-2.2' assembly='labM.Tests' namespace='labM.Tests.MappingModel' default-lazy='false'>
  <class name='Patient' table='map_patient'>
    <id name='PatientId' unsaved-value='0'><generator class='native'/></id>
    <property name='Name'/>
    <bag name='Samples' inverse='true'><key column='patient_id'/><one-to-many class='Sample'/></bag>
  </class>
  <class name='Sample' table='map_sample'>
    <id name='SampleId' unsaved-value='0'><generator class='native'/></id>
    <property name='Barcode'/>
    <property name='Taken'/>
    <many-to-one name='Patient' column='patient_id'/>
    <bag name='Results' inverse='true'><key column='sample_id'/><one-to-many class='Result'/></bag>
  </class>
  <class name='Result' table='map_result'>
    <id name='ResultId' unsaved-value='0'><generator class='native'/></id>
    <property name='Code'/>
    <property name='Value'/>
    <property name='Unit'/>
    <many-to-one name='Sample' column='sample_id'/>
  </class>
</hibernate-mapping>";

        private static ISessionFactory factory;
        private static string failure;

        /// <summary>
        /// Builds the factory once and creates the tables anew; null (with the reason in
        /// Failure) when no server is reachable.
        /// </summary>
        public static ISessionFactory Factory
        {
            get
            {
                lock (Hbm)
                {
                    if (factory != null || failure != null)
                    {
                        return factory;
                    }
                    string connection = System.Environment.GetEnvironmentVariable(Variable);
                    if (string.IsNullOrEmpty(connection))
                    {
                        failure = Variable + " is not set: no PostgreSQL server to use (see README, mapping tests)";
                        return null;
                    }
                    try
                    {
                        Configuration cfg = new Configuration();
                        cfg.SetProperty(NHibernate.Cfg.Environment.Dialect, typeof(NHibernate.Dialect.PostgreSQL83Dialect).AssemblyQualifiedName);
                        cfg.SetProperty(NHibernate.Cfg.Environment.ConnectionDriver, typeof(NHibernate.Driver.NpgsqlDriver).AssemblyQualifiedName);
                        cfg.SetProperty(NHibernate.Cfg.Environment.ConnectionString, connection);
                        cfg.SetProperty(NHibernate.Cfg.Environment.CurrentSessionContextClass, "thread_static");
                        cfg.AddXml(Hbm);
                        new SchemaExport(cfg).Create(false, true);
                        factory = cfg.BuildSessionFactory();
                    }
                    catch (Exception e)
                    {
                        failure = "PostgreSQL server from " + Variable + " not reachable: " + e.Message;
                    }
                    return factory;
                }
            }
        }

        public static string Failure
        {
            get { return failure; }
        }
    }

    /// <summary>A test that needs the database; skipped, with the reason, when no server is reachable.</summary>
    public sealed class DatabaseFactAttribute : Xunit.FactAttribute
    {
        public DatabaseFactAttribute()
        {
            if (Database.Factory == null)
            {
                Skip = Database.Failure;
            }
        }
    }
}
