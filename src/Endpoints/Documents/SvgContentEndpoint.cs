/*
 * Returns the stored SVG bytes of a document by id. On one open connection it reads the document's
 * owner and group and denies access when the user may not read that document. It then fetches the
 * content and sends it as raw bytes, or 404 when there is none.
 */
using Dapper;
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels.Documents;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Belbeno.Oik.Web.Endpoints.Documents
{
  public class SvgContentEndpoint : OikEndpointWithBytesResponse<SvgContentRequest>
  {
    private readonly IUserInfrastructure _infr;

    /// <summary>
    /// <see cref="Endpoint{TRequest, TResponse}.Configure()"/>
    /// </summary>
    public override void Configure()
    {
      Configure(new SvgContentData());
    }

    public SvgContentEndpoint(IUserInfrastructure infr)
    {
      _infr = infr;
    }

    /// <summary>
    /// <see cref="Endpoint{TRequest, TResponse}.HandleAsync(TRequest, CancellationToken)"/>
    /// </summary>
    public override async Task HandleAsync(SvgContentRequest request, CancellationToken ct)
    {
      // The connection is disposed when the handler returns, which covers every early exit.
      using var sql = _infr.CreateOikSqlConnection();
      await sql.OpenAsync(ct);

      const string docQuery = @"SELECT doc_type, name, user_id, group_id
                        FROM oik_doc AS doc
                        WHERE doc.id = @Id";
      var doc = await sql.DbConnection.QueryFirstOrDefaultAsync<DocumentResponse>(docQuery, new { request.Id });
      // An unknown id skips the permission check; the second query then finds no row and the
      // request ends in 404.
      if (doc is not null && !Resolve<IUserInfo>().CanReadDocument(doc.UserId, doc.GroupId, Resolve<SecurityConfig>()))
      {
        await Send.ForbiddenAsync(ct);
        return;
      }

      // The left join yields a row with null content for a document that has no SVG entry, so such
      // a document also ends in 404.
      string query =
                    @"SELECT content
                        FROM oik_doc AS doc
                          LEFT JOIN oik_doc_svg AS svg ON doc.id = svg.id
                        WHERE doc.id = @Id";

      var svgContent = await sql.DbConnection.QueryFirstOrDefaultAsync<byte[]>(query, new { request.Id });

      if (svgContent == null)
      {
        await Send.NotFoundAsync(ct);
        return;
      }

      await Send.BytesAsync(svgContent, contentType: ResponseType, cancellation: ct);
    }

    public class RequestValidator : Validator<SvgContentRequest>
    {
      public RequestValidator()
      {
        RuleFor(q => q.Id).NotNull().NotEmpty();
      }
    }
  }
}
