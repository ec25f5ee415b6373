using Rhino;
using Rhino.Geometry;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace RhinoJoint2
{
    public class Elements : IEnumerable<KeyValuePair<string, Element>>
    {
        //сортированный лист всех элементов
        //в случае когда дедь поверхности покрывает несколько элементов
        //отрисовать из можно одним Pline
        //при этом данные будут внутри комплексного элемента

        SortedList<string, Element> eSL; //мастер лист данных - string база

        public List<GeometryBase> r;

        public Element this[int index]
        {
            get
            {
                return eSL.Values[index];
            }
            set
            {
                // SortedList does not allow setting a value by index, so it is set by the key at
                // that index.
                eSL[eSL.Keys[index]] = value;
            }
        }
        public Element this[String key]
        {
            get
            {
                return eSL[key];
            }
            set
            {
                eSL[key] = value;
            }
        }

        public List<Element> GetList()
        {
            return eSL.Values.ToList<Element>();
        }
        /// <summary>
        /// The this() call is needed so the list exists before Add runs.
        /// </summary>
        public Elements(List<Element> listElements) : this()
        {
            foreach (Element e in listElements)
                Add(e);
        }

        public Elements()
        {
            // Order comes from KeyComparer, and Partition relies on this order to keep each group
            // together.
            eSL = new SortedList<string, Element>(new KeyComparer());
            r = new List<GeometryBase>();
        }

        /// <summary>
        /// //получить данные из разных сущностей по 2м ключам
        //в общем контексте не существует
        //в контексте класса Element данные относятся к слою
        /// </summary>
        /// <param name="f"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public Plane GetOutlinePlane(String f, int e)
        {
            return (eSL[f].outlines[e]).plane;
        }
        public Vector3d GetOutlinePlaneX(String f, int e)
        {
            return (eSL[f].outlines[e]).plane.XAxis;
        }
        public Vector3d GetOutlinePlaneY(String f, int e)
        {
            return (eSL[f].outlines[e]).plane.YAxis;
        }
        public Vector3d GetOutlinePlaneZ(String f, int e)
        {
            return (eSL[f].outlines[e]).plane.ZAxis;
        }
        public List<Polyline> GetOutlinePlines(String f, int e)
        {
            return (eSL[f].outlines[e]).plines;
        }
        public OutlineType GetOutlineType(String f, int e)
        {
            return (eSL[f].outlines[e]).name;
        }
        public Elements Duplicate()
        {
            Elements esNew = new Elements();
            foreach (var e in eSL)
                esNew.Add(e.Value.Duplicate());

            foreach (var v in r)
                esNew.r.Add(v.Duplicate());

            return esNew;
        }
        public void Transform(Transform xform)
        {
            foreach (var e in eSL)
                e.Value.Transform(xform);

            foreach (var v in r)
                v.Transform(xform);
        }

        /// <summary>
        /// добавить Element в список
        /// </summary>
        /// <param name="item"></param>
        public void Add(Element item)
        {
            String key = item.key;
            // SortedList.Add throws on a key that is already there, so every key must be unique.
            eSL.Add(key, item);

        }
        // выполнить сортировку данных
        /// <summary>
        /// складывает данные в отдельные Elements в зависимости от уровня итерации , обычно начинающейся с 0
        /// </summary>
        /// <param name="level">итерация</param>
        /// <returns>ущзиды по уровням в случае если иерархии нет сложит все в ноль</returns>
        public List<Elements> Partition(int level = 0, bool addRefGeometry = true)
        {
            List<Elements> elements = new List<Elements>();
            // An empty list gives an empty result, not one empty group, so callers must handle a
            // list with no groups.
            if(eSL.Count == 0)
                return elements;

            Elements es = new Elements();
            int ii = -10;
            bool flag = true;
            foreach (var k in eSL)
            {
                // Every key must have more parts than the level, or idx[level] throws.
                int[] idx = k.Value.KeyToIntArray();
                // Members come in key order, so a new group starts each time the value at this key
                // level changes. The start value -10 only marks that nothing has been seen yet;
                // the flag stops an empty group being added before the first member.
                if (ii != idx[level])
                {
                    if (flag == false)
                    {
                        elements.Add(es);
                        es = new Elements();
                    }
                }

                es.Add(k.Value);
                // Reference geometry is picked by the key value at this level, once per group and
                // only when r has that many items. Keys 0.., 1.. with three items in r give r[0]
                // and r[1]; a group with no matching item gets none.
                if(r.Count > idx[level] && addRefGeometry && ii != idx[level])
                    es.r.Add(r[idx[level]]);

                ii = idx[level];
                flag = false;
            }
            // The last group is only added after the loop ends, so it must not be skipped.
            elements.Add(es);

            return elements;
        }


        //IEnumerator to be able to use linq in old school way
        public IEnumerator<KeyValuePair<string, Element>> GetEnumerator()
        {
            return eSL.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        public override string ToString()
        {
            return "Elements " + eSL.Count + " Ref " + r.Count;
        }
        /// <summary>
        /// Получить информацию из других данных (должны быть объекты RST линий)
        /// найти какой из DIR совпадает и сделать разворот если необходимо.
        /// простой гезометрией - точки, полилинии, линии.
        /// единственная проблема - напавление линии в случае если ось откороченная.
        /// </summary>
        /// <param name="lines"> лист линий с заполненными вектоорами напаравлений - удлиненными линиями от точки</param>
        public void GetEdgeDirections(List<Line> lines)
        {
            foreach (var ev in eSL)
            {
                BoundingBox bb = ev.Value.bbox;

                for (int i = 0; i < lines.Count; i++)
                {
                    if (!(bb.Contains(lines[i].From) || bb.Contains(lines[i].To)))
                        continue;

                    // Outlines 0 and 1 are the two main faces; from index 2 on each outline
                    // matches the slot ev[j - 2].
                    for (int j = 2; j < ev.Value.outlines.Count; j++)
                    {
                        if (!(ev.Value.outlines[j].bbox.Contains(lines[i].From) || ev.Value.outlines[j].bbox.Contains(lines[i].To)))
                            continue;

                        // The line must lie on the edge outline's plane, within 0.0001 at one end.
                        if (!(Math.Abs(ev.Value.outlines[j].plane.DistanceTo(lines[i].From)) < 0.0001 ||
                            Math.Abs(ev.Value.outlines[j].plane.DistanceTo(lines[i].To)) < 0.0001))
                            continue;

                        // The From point must also touch the outline of face 0 or face 1 (within
                        // 0.001); otherwise the line is skipped.
                        Point3d pt = ev.Value.outlines[0].plines[0].ClosestPoint(lines[i].From);
                        if (!(pt.DistanceTo(lines[i].From) < 0.001))
                        {
                            pt = ev.Value.outlines[1].plines[0].ClosestPoint(lines[i].From);
                            if (!(pt.DistanceTo(lines[i].From) < 0.001))
                                continue;
                        }

                        Line ll = lines[i];
                        // The direction is flattened onto the plane of face 0, so only its
                        // in-plane part is stored.
                        ll.Transform(Rhino.Geometry.Transform.PlanarProjection(ev.Value.outlines[0].plane));
                        ev.Value.ev[j - 2] = ll.Direction;
                    }
                }
            }
        }
        /// <summary>
        /// Получить информацию из других данных (должны быть объекты RST линий)
        /// искать элемент по центру (у элемента есть bb и outlinesCent)
        /// для каждой линии найти должен ли он быть прилипшим к item - условия:
        /// - что осевая линия внутри габарита, что сечение внутри габарита (или все внешние сеч имеют ту же самую ось )
        /// </summary>
        /// <param name="lines"></param>
        public void GetElementDirections(List<Line> lines)
        {
            try
            {
                foreach (var ev in eSL)
                {
                    BoundingBox bb = ev.Value.bbox;

                    for (int i = 0; i < lines.Count; i++)
                    {
                        if (!(bb.Contains(lines[i].From) || bb.Contains(lines[i].To)))
                            continue;

                        for (int j = 0; j < 2; j++)
                        {
                            if (!(ev.Value.outlines[j].bbox.Contains(lines[i].From) || ev.Value.outlines[j].bbox.Contains(lines[i].To)))
                                continue;

                            // This plane tolerance is looser (0.01) than in GetEdgeDirections.
                            if (!(Math.Abs(ev.Value.outlines[j].plane.DistanceTo(lines[i].From)) < 0.01 ||
                                Math.Abs(ev.Value.outlines[j].plane.DistanceTo(lines[i].To)) < 0.01))
                                continue;


                            Line ll = lines[i];
                            ll.Transform(Rhino.Geometry.Transform.PlanarProjection(ev.Value.outlines[0].plane));
                            // One matching line sets the direction for every edge outline of the
                            // member.
                            for (int k = 2; k < ev.Value.outlines.Count; k++)
                            {
                                Vector3d poss = ll.Direction;
                                Point3d pos3 = ev.Value.outlines[k].plane.Origin;

                                // The direction is turned to point away from the centre: if a step
                                // along it from the edge origin comes closer to the centre, it is
                                // reversed.
                                if (ev.Value.outlinesCenter.plane.Origin.DistanceToSquared(pos3 + (poss * 1)) <
                                    ev.Value.outlinesCenter.plane.Origin.DistanceToSquared(pos3 - (poss * 1)))
                                    poss.Reverse();

                                ev.Value.ev[k - 2] = poss;
                            }
                            // Only the first face that matches a line is used.
                            break;
                        }
                    }
                }
            }
            catch (Exception e) { Debug.Log(e.ToString(), true); }
        }
    }
}
