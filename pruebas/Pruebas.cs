// Pruebas de la librería de integraciones contra el PostgreSQL de bd/arranca.sh, con los servicios unidos como en el
// ejemplo. Todas en una clase, así que se ejecutan de una en una.
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using Xunit;

using Dalrazo.Bd.Servicios;
using Dalrazo.Integraciones.Atributos;
using Dalrazo.Integraciones.Modelos;
using Dalrazo.Integraciones.Repositorios;
using Dalrazo.Integraciones.Repositorios.Contextos;
using Dalrazo.Integraciones.Servicios;
using Dalrazo.Inyecciones;

namespace Dalrazo.Integraciones.Pruebas;

/// <summary>
/// Payload that the JSON in CAMPOS_MODIF is read into for the "PRUEBAS" integrator. The JSON test
/// shows that property names bind whatever their case.
/// </summary>
public class DatosDePrueba
{
    public string? Codigo    { get; set; }
    public string? Poblacion { get; set; }
}

/// <summary>
/// Registered for entity "PRUEBAS" with no process, so the process test expects it to accept rows
/// with process A, M and B.
/// </summary>
[Integrador("PRUEBAS")]
public class IntegradorDePrueba : IntegradorDeEntidadBase<DatosDePrueba>
{
    /// <summary>
    /// A Codigo of "MAL" throws the base class's integration exception, whose message becomes the
    /// result's observation ("Código no válido"). Any other code returns "&lt;process&gt;
    /// &lt;code&gt; &lt;town&gt;", for example "Alta 28001 Madrid".
    /// </summary>
    protected override Task<string?> IntegraAsync( long p_n_sec, string p_entidad, Proceso p_proceso, DatosDePrueba p_datos ) =>
        p_datos.Codigo == "MAL"
            ? throw ExcepcionDeIntegracion("Código no válido")
            : Task.FromResult<string?>($"{p_proceso} {p_datos.Codigo} {p_datos.Poblacion}");
}

/// <summary>
/// Bound only to Alta, so a "B" row for "PRUEBAS_ALTAS" finds no integrator and ends in error.
/// </summary>
[Integrador("PRUEBAS_ALTAS", Proceso.Alta)]
public class IntegradorDeAltas : IntegradorDeEntidadBase
{
    /// <summary>
    /// Untyped base: it receives the raw JSON text and answers "alta" whatever it contains.
    /// </summary>
    public override Task<string?> IntegraAsync( long p_n_sec, string p_entidad, Proceso p_proceso, string p_datos ) =>
        Task.FromResult<string?>("alta");
}

/// <summary>
/// Concrete service so that a test can start and stop the alert listener by hand against the shared
/// provider.
/// </summary>
public class ServicioDePrueba( IServiceProvider p_servicios ) : ServicioDeIntegracionesBase(p_servicios);

public class Pruebas : IDisposable
{
    /// <summary>
    /// Static, so every test in the class shares this configuration, the provider and the data
    /// source. Environment variables are added last and override appsettings.json.
    /// </summary>
    private static readonly IConfiguration configuracion = new ConfigurationBuilder()
        .SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json").AddEnvironmentVariables().Build();

    /// <summary>
    /// Wires services as the example program does, plus this assembly, so the test integrators
    /// above are registered.
    /// </summary>
    private static readonly ServiceProvider servicios = new ServiceCollection()
        .AddSingleton(configuracion)
        .AddDbContext<Contexto>( o => o.UseNpgsql(configuracion.GetConnectionString("Defecto")) )
        .RegistraServicios( typeof(Integrador).Assembly, typeof(IProveedorDeUnidadesDeTrabajo).Assembly, typeof(Pruebas).Assembly )
        .BuildServiceProvider();

    /// <summary>
    /// Separate data source for raw SQL, used to seed and read CAMBIOS_INTEG outside the library's
    /// EF context.
    /// </summary>
    private static readonly NpgsqlDataSource bd = NpgsqlDataSource.Create(configuracion.GetConnectionString("Defecto")!);

    /// <summary>
    /// xUnit builds a new instance for each test and disposes it afterwards, so scoped services
    /// such as the context and repository are never shared between tests.
    /// </summary>
    private readonly IServiceScope ambito = servicios.CreateScope();

    public void Dispose() => ambito.Dispose();

    private T Dame<T>() where T : notnull => ambito.ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// Collects the async stream of results into an array, one entry per integration, in the order
    /// they were passed.
    /// </summary>
    private Task<IIntegrador.Resultado[]> TrataAsync( params IIntegrador.Integracion[] p_integraciones ) =>
        Dame<IIntegrador>().TratarIntegracionesPendientesAsync(p_integraciones).ToArrayAsync().AsTask();

    /// <summary>
    /// Values are bound by position, in the order given, to the $1, $2… placeholders of the SQL.
    /// </summary>
    private static NpgsqlCommand Comando( string p_sql, params object[] p_valores )
    {
        var v_comando = bd.CreateCommand(p_sql);
        foreach(var v_valor in p_valores)
            v_comando.Parameters.Add( new NpgsqlParameter { Value = v_valor } );
        return v_comando;
    }

    /// <summary>
    /// Borra las filas del evento e inserta las dadas.
    /// </summary>
    private static async Task InsertaAsync( string p_evento, params (long N_sec, string Entidad, string Proceso, string Datos, string Estado)[] p_filas )
    {
        // Deleting first lets each test be rerun. Each test also uses its own EVENTO, so tests
        // never touch each other's rows.
        await using(var v_comando = Comando("DELETE FROM \"CAMBIOS_INTEG\" WHERE \"EVENTO\" = $1", p_evento))
            await v_comando.ExecuteNonQueryAsync();
        foreach(var f in p_filas)
        {
            await using var v_comando = Comando
            (
                "INSERT INTO \"CAMBIOS_INTEG\" (\"N_SEC\", \"EVENTO\", \"ENTIDAD\", \"PROCESO\", \"CAMPOS_MODIF\", \"ESTADO\") " +
                "VALUES ($1, $2, $3, $4, $5, $6)",
                f.N_sec, p_evento, f.Entidad, f.Proceso, f.Datos, f.Estado
            );
            await v_comando.ExecuteNonQueryAsync();
        }
    }

    /// <summary>
    /// Keyed by N_SEC. NULL F_ENVIO and OBSERVACION come back as null, so untouched rows can be
    /// asserted as (estado, null, null).
    /// </summary>
    private static async Task<Dictionary<long, (string Estado, DateTime? Fecha, string? Observacion)>> LeeAsync( string p_evento )
    {
        var v_filas = new Dictionary<long, (string, DateTime?, string?)>();
        await using var v_comando = Comando
        (
            "SELECT \"N_SEC\", \"ESTADO\", \"F_ENVIO\", \"OBSERVACION\" FROM \"CAMBIOS_INTEG\" WHERE \"EVENTO\" = $1", p_evento
        );
        await using var v_lector = await v_comando.ExecuteReaderAsync();
        while(await v_lector.ReadAsync())
            v_filas[v_lector.GetInt64(0)] = ( v_lector.GetString(1),
                v_lector.IsDBNull(2) ? null : v_lector.GetDateTime(2), v_lector.IsDBNull(3) ? null : v_lector.GetString(3) );
        return v_filas;
    }

    /// <summary>
    /// Polls up to 100 times, 100 ms apart (about 10 s), then asserts once more. A timeout
    /// therefore fails the test instead of hanging.
    /// </summary>
    private static async Task EsperaAsync( Func<Task<bool>> p_condicion )
    {
        for(var i = 0; i < 100 && !await p_condicion(); i++)
            await Task.Delay(100);
        Assert.True(await p_condicion());
    }

    // LOS TRABAJOS

    [Fact]
    public async Task IntegraAsync_TrataLasPendientesDelEventoYGuardaSuEstado()
    {
        // Row 1 is valid, row 2 has the unknown process "X", and row 3 is already "T", so it is
        // not pending. The other event's pending row must stay untouched.
        await InsertaAsync( "PR_INTEGRA",
            (1, "PRUEBAS", "A", """{"Codigo":"28001","Poblacion":"Madrid"}""", "P"),
            (2, "PRUEBAS", "X", "{}", "P"),
            (3, "PRUEBAS", "A", "{}", "T") );
        await InsertaAsync( "PR_INTEGRA_OTRO", (1, "PRUEBAS", "A", "{}", "P") );

        var v_resultados = await Dame<IIntegrador>().IntegraAsync("PR_INTEGRA");

        // Only the pending rows of the requested event are processed, in N_SEC order.
        Assert.Equal( new long[] { 1, 2 }, v_resultados.Select(r => r.N_sec) );
        var v_filas = await LeeAsync("PR_INTEGRA");
        Assert.Equal( ("T", "Alta 28001 Madrid"), (v_filas[1].Estado, v_filas[1].Observacion) );
        Assert.Equal( "E", v_filas[2].Estado );
        Assert.Contains( "(\"X\")", v_filas[2].Observacion );
        Assert.All( new[] { v_filas[1], v_filas[2] }, f => Assert.NotNull(f.Fecha) );
        // Row 3 is left exactly as inserted, with no send date or observation written.
        Assert.Equal( ("T", null, null), v_filas[3] );
        Assert.Equal( "P", (await LeeAsync("PR_INTEGRA_OTRO"))[1].Estado );
    }

    [Fact]
    public async Task ServicioDeIntegraciones_TrataLoInsertadoAlRecibirLaAlerta()
    {
        // Clears the event with no rows, so nothing is pending before the service starts.
        await InsertaAsync("PR_ALERTA");
        var v_servicio = new ServicioDePrueba(servicios);
        await v_servicio.StartAsync(default);
        try
        {
            // Waits until the service's LISTEN shows in pg_stat_activity. A notification sent
            // before the connection listens is not delivered to it, so inserting earlier could
            // leave the row pending.
            await EsperaAsync( async () =>
            {
                await using var v_comando = Comando("SELECT count(*) FROM pg_stat_activity WHERE query LIKE 'LISTEN%'");
                return (long)(await v_comando.ExecuteScalarAsync())! > 0;
            } );
            await InsertaAsync( "PR_ALERTA", (1, "PRUEBAS", "M", """{"Codigo":"41001"}""", "P") );
            await EsperaAsync( async () => (await LeeAsync("PR_ALERTA"))[1].Estado == "T" );
        }
        finally { await v_servicio.StopAsync(default); }
    }

    [Fact]
    public async Task TratarIntegracionesPendientesAsync_DevuelveUnResultadoPorIntegracionSinGuardarNada()
    {
        await InsertaAsync( "PR_TRATAR", (1, "PRUEBAS", "B", "{}", "P") );

        // The second integration names an entity with no integrator. Each integration still gets
        // its own result, and the stored row stays "P" with no date.
        var v_resultados = await TrataAsync( new(1, "PR_TRATAR", "PRUEBAS", "B", "{}"), new(2, "PR_TRATAR", "NADIE", "A", "{}") );

        Assert.Equal( new[] { IIntegrador.Estado.Tratado, IIntegrador.Estado.Error }, v_resultados.Select(r => r.Estado) );
        Assert.Equal( ("P", null, null), (await LeeAsync("PR_TRATAR"))[1] );
    }

    [Fact]
    public async Task IntegradorDeEntidadBase_PasaLosDatosJsonAlIntegradorTipadoSinMirarMayusculas()
    {
        // Upper-case "CODIGO" and lower-case "poblacion" still bind to Codigo and Poblacion.
        var v_resultado = Assert.Single( await TrataAsync( new IIntegrador.Integracion(1, "PR_JSON", "PRUEBAS", "A", """{"CODIGO":"08001","poblacion":"Barcelona"}""") ) );

        Assert.Equal( "Alta 08001 Barcelona", v_resultado.Observaciones );
    }

    [Fact]
    public async Task Repositorio_GuardaElEstadoDeLaIntegracionOFallaSiNoExiste()
    {
        await InsertaAsync( "PR_REPO", (1, "PRUEBAS", "A", "{}", "T") );
        var v_repositorio = Dame<IRepositorioIntegraciones>();
        var v_fecha       = new DateTime(2026, 1, 2);

        // Runs each save method in turn on the same row, checking the state letter, date and
        // observation after each: P, then T, then E.
        foreach(var (v_guarda, v_estado) in new (Func<long, string, DateTime, string, Task>, string)[]
            {
                (v_repositorio.GuardaEstadoPendienteAsync, "P"),
                (v_repositorio.GuardaEstadoTratadoAsync, "T"),
                (v_repositorio.GuardaEstadoErrorAsync, "E"),
            })
        {
            await v_guarda(1, "PR_REPO", v_fecha, $"estado {v_estado}");
            Assert.Equal( (v_estado, v_fecha, $"estado {v_estado}"), (await LeeAsync("PR_REPO"))[1] );
        }
        // N_SEC 2 does not exist for this event, so the save throws.
        var v_error = await Assert.ThrowsAnyAsync<Exception>( () => v_repositorio.GuardaEstadoTratadoAsync(2, "PR_REPO", v_fecha, "") );
        Assert.EndsWith( "integración no encontrada", v_error.Message );
        // El fallo no deja nada pendiente en el contexto para los guardados siguientes
        await v_repositorio.GuardaEstadoTratadoAsync(1, "PR_REPO", v_fecha, "otra vez");
        Assert.Equal( ("T", v_fecha, "otra vez"), (await LeeAsync("PR_REPO"))[1] );
    }

    // LAS REGLAS

    [Fact]
    public async Task TratarIntegracionesPendientesAsync_AcabaEnErrorConElMotivo()
    {
        // Four distinct failures: an empty process, an unknown entity, the integrator's own
        // exception and text that is not JSON.
        var v_resultados = await TrataAsync
        (
            new(1, "PR_ERRORES", "PRUEBAS", "", "{}"),
            new(2, "PR_ERRORES", "NADIE", "A", "{}"),
            new(3, "PR_ERRORES", "PRUEBAS", "A", """{"Codigo":"MAL"}"""),
            new(4, "PR_ERRORES", "PRUEBAS", "A", "{no es json")
        );

        Assert.All( v_resultados, r => Assert.Equal(IIntegrador.Estado.Error, r.Estado) );
        Assert.StartsWith( "No se ha indicado el proceso o no es un proceso válido", v_resultados[0].Observaciones );
        Assert.Equal( "Sin integrador para la entidad \"NADIE\" y el proceso \"A\".", v_resultados[1].Observaciones );
        Assert.Equal( "Código no válido", v_resultados[2].Observaciones );
        // An exception that is not an integration exception gives an observation prefixed with its
        // type name in brackets.
        Assert.StartsWith( "[JsonException] ", v_resultados[3].Observaciones );
    }

    [Fact]
    public async Task Integrador_SinProcesoCubreAltaModificacionYBajaYConProcesoSoloEse()
    {
        var v_resultados = await TrataAsync
        (
            new(1, "PR_PROCESOS", "PRUEBAS", "A", "{}"),
            new(2, "PR_PROCESOS", "PRUEBAS", "M", "{}"),
            new(3, "PR_PROCESOS", "PRUEBAS", "B", "{}"),
            new(4, "PR_PROCESOS", "PRUEBAS_ALTAS", "A", "{}"),
            new(5, "PR_PROCESOS", "PRUEBAS_ALTAS", "B", "{}")
        );

        Assert.Equal( new[] { IIntegrador.Estado.Tratado, IIntegrador.Estado.Tratado, IIntegrador.Estado.Tratado,
            IIntegrador.Estado.Tratado, IIntegrador.Estado.Error }, v_resultados.Select(r => r.Estado) );
    }

    [Fact]
    public void Integrador_NoSeConstruyeConDosIntegradoresParaUnaEntidadYProceso()
    {
        // Built directly with two Alta integrators for the same entity, so the constructor's
        // duplicate check throws. Assert.Throws matches the exact type, so it must be a plain
        // Exception.
        var v_error = Assert.Throws<Exception>( () => new Integrador
            (
                Dame<IProveedorDeUnidadesDeTrabajo>(),
                Dame<IRepositorioIntegraciones>(),
                new IIntegradorDeEntidad[] { new IntegradorDeAltas(), new IntegradorDeAltas() }
            ) );

        Assert.Equal( "Ya existe un integrador para la entidad \"PRUEBAS_ALTAS\" y el proceso \"Alta\".", v_error.Message );
    }
}
