/*
 * Base for every stored entity: a Guid primary key marked as database-generated on insert.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelmeZa.Domain.Entities.DB;

public abstract class DBEntity
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public Guid Id { get; set; }
}
