/*
 * Holds one row of a container label query as public fields, with no Status and no database writes
 * of its own. The Init extension copies each row of a DataTable into a new ContainerLabelDto and
 * appends it to a ContainerLabelModel's lDto without clearing the list. Calling it twice with the
 * same table therefore yields each row twice, in row order.
 */
using System.Data;
using static QSEnv;
using xEngine.Framework;

namespace peldaBex
{
///////////////////////////////////////////////////////////////////////////////////
// Dto
///////////////////////////////////////////////////////////////////////////////////
public class ContainerLabelDto
    {

        public string cont_id;
        public string cup_id;
        public string cup_seq;
        public string cup_trayCup;
        public int? cup_idx;
        public int? cup_instrument;
        public string cs_code;
        public string w_name;
        public int? num;
        /// <summary>
        /// The only field that cannot be null; it stays false until Init sets it from the row
        /// through ToBool.
        /// </summary>
        public bool done;

        // construct
        public ContainerLabelDto()
        {
        }
    }

    ///////////////////////////////////////////////////////////////////////////////////
    //
    // Extensions 
    //
    ///////////////////////////////////////////////////////////////////////////////////
    public static class ContainerLabelModelExtensions
    {
         public static void Init( this ContainerLabelModel model_, DataTable dt_ )
        {
            foreach (DataRow dr in dt_.Rows)
            {
                model_.lDto.Add(new ContainerLabelDto
                {
                    cont_id = dr.ToDbString("cont_id"),
                    cup_id = dr.ToDbString("cup_id"),
                    cup_seq = dr.ToDbString("cup_seq"),
                    cup_trayCup = dr.ToDbString("cup_trayCup"),
                    cup_idx = dr.ToInt("cup_idx", true),
                    cup_instrument = dr.ToInt("cup_instrument", true),
                    cs_code = dr.ToDbString("cs_code"),
                    w_name = dr.ToDbString("w_name"),
                    num = dr.ToInt("num", true),
                    done = dr.ToBool("done")
                });
            }
        }
    }
}
